using UnityEngine;

/// <summary>Recolours a flower by swapping between its palette materials,
/// one material per swatch.</summary>
public class FlowerTint : MonoBehaviour
{
    [Tooltip("Index into FlowerPalette. Change in play via the paint menu; in the "
        + "editor set it and use the Apply Swatch context menu.")]
    public int swatchIndex;
    [Tooltip("One material per palette swatch, in palette order. Filled by the swatch "
        + "generator.")]
    public Material[] swatchMaterials;

    private Renderer[] renderers;

    /// <summary>Whether this flower carries any swatch materials to swap to.</summary>
    public bool HasSwatchMaterials { get { return swatchMaterials != null && swatchMaterials.Length > 0; }
    }

    /// <summary>The material for a palette index, for anything that has to show
    /// the colour without applying it. Null when this flower has no swatch
    /// materials at all.</summary>
    public Material MaterialFor(int index)
    {
        if (!HasSwatchMaterials) return null;
        // For example, index 12 with 10 materials gives material 9, and -1 gives material 0.
        index = Mathf.Clamp(index, 0, swatchMaterials.Length - 1);
        return swatchMaterials[index];
    }

    /// <summary>The flower's own colour: the Natural material's _Color, or
    /// white when there is none.</summary>
    public Color NaturalColor
    {
        get
        {
            Material natural = MaterialFor(FlowerPalette.Natural);
            // Materials without _Color fall back to white instead of throwing.
            return natural != null && natural.HasProperty("_Color")
                ? natural.GetColor("_Color") : Color.white;
        }
    }

    [ContextMenu("Apply Swatch")]
    public void ApplyCurrentSwatch() { ApplySwatch(swatchIndex); }

    /// <summary>Swap every renderer on this flower to the swatch's material.</summary>
    public void ApplySwatch(int index)
    {
        Material material = MaterialFor(index);
        if (material == null) return;
        // The stored index is the clamped one, so it matches the material actually shown.
        swatchIndex = Mathf.Clamp(index, 0, swatchMaterials.Length - 1);

        // Cached: found once and reused on later swaps.
        if (renderers == null) renderers = GetComponentsInChildren<Renderer>(true);
        // sharedMaterial swaps which asset the renderer uses without creating a per-renderer copy.
        foreach (Renderer r in renderers) r.sharedMaterial = material;
    }
}
