/*
 * Show and Hide are static entry points that share one static table, keyed by root object, of
 * records describing what each highlight changed. The first Show for a root moves its renderers'
 * objects onto the highlight layer, noting their old layers, and then writes the glow values.
 * Later Show and Hide calls only change that root's counts and rewrite the values for whichever
 * style now wins. When the last count drops to zero, Hide puts each object back on its noted layer
 * and removes the record.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using System.Collections.Generic;

// Makes interactable things glow. A highlighted object's mesh renderers move
// onto the "Highlight" layer, and one global HDRP Custom Pass redraws that
// layer with a dedicated material. Depth is tested but not written, so the
// glow sits on the object without hiding what is in front of it.
//
// Two styles share the machinery: Interact (the default) uses the
// material's own colour, rim, base glow and pulse; Warn swaps in a red
// colour with its own rim, base glow and pulse. Show and Hide are counted
// per style, so several callers can hold the same object. When both styles
// are held, Interact is applied.
//
// Per-object values reach the shader through a MaterialPropertyBlock. A
// HighlightBoost on the root scales its rim and base glow, and a
// HighlightExclude keeps its renderers off the layer.
public class InteractionHighlight : MonoBehaviour
{
    public const string LayerName = "Highlight";
    public const string MaterialResource = "Highlight/InteractionHighlight";
    public const string ShaderName = "Shader Graphs/InteractionHighlight";

    public enum Style
    {
        Interact,
        Warn
    }

    [Tooltip("Left empty, Resources/Highlight/InteractionHighlight is used, or failing that a material made from the shader.")]
    public Material highlightMaterial;

    [Header("Warning Glow")]
    [Tooltip("The colour a basket and its wrong-species flowers glow.")]
    public Color warnColor = new Color(1f, 0.12f, 0.08f, 1f);
    [Tooltip("Absolute, not relative to the aim glow: the glow is additive over a lit basket, and at the aim glow's 1.5 / 0.12 it could not be seen at all (rendered 2026-09-05: 3 / 0.4 barely, 5 / 0.8 clearly). The base glow is what reads, since a basket's rim is mostly hidden by its own dome.")]
    public float warnRimStrength = 4f;
    public float warnBaseGlow = 0.7f;
    public float warnPulseSpeed = 1.6f;
    public float warnPulseAmount = 0.3f;

    private static InteractionHighlight instance;
    private static MaterialPropertyBlock block;
    private static readonly Dictionary<GameObject, Record> records = new Dictionary<GameObject, Record>();

    private static readonly int HighlightColorId = Shader.PropertyToID("_HighlightColor");
    private static readonly int RimStrengthId = Shader.PropertyToID("_RimStrength");
    private static readonly int BaseGlowId = Shader.PropertyToID("_BaseGlow");
    private static readonly int PulseSpeedId = Shader.PropertyToID("_PulseSpeed");
    private static readonly int PulseAmountId = Shader.PropertyToID("_PulseAmount");

    /// <summary>
    /// Stays -1 until Awake finds the layer; Show tests for this and does nothing on a scene with
    /// no such layer.
    /// </summary>
    private int highlightLayer = -1;

    private class Record
    {
        public Style applied;
        /// <summary>
        /// Indexed by (int)Style, so the size of two matches the two enum values.
        /// </summary>
        public int[] counts = new int[2];
        /// <summary>
        /// objects, originalLayers and renderers are filled together in
        /// MoveRenderersToHighlightLayer, so one index names one renderer's object, its old layer
        /// and the renderer itself.
        /// </summary>
        public List<GameObject> objects = new List<GameObject>();
        public List<int> originalLayers = new List<int>();
        public List<Renderer> renderers = new List<Renderer>();
        public float boost = 1f;
    }

    void Awake()
    {
        // With several components, the last one to wake becomes the instance.
        instance = this;
        highlightLayer = LayerMask.NameToLayer(LayerName);
        if (highlightLayer < 0)
        {
            Debug.LogWarning("InteractionHighlight: no 'Highlight' layer in Tags and Layers. Run TidyUp > Launch > Setup Launch Systems. Nothing will highlight.");
            return;
        }
        // Without the layer no pass is built, since its layer mask could not be formed.
        BuildVolume();
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
        records.Clear();
    }

    public static void Show(GameObject root)
    {
        Show(root, Style.Interact);
    }

    public static void Show(GameObject root, Style style)
    {
        if (root == null)
        {
            return;
        }
        EnsureInstance();
        // AddComponent on the new object in EnsureInstance runs Awake at once, so highlightLayer
        // is already resolved when this check runs.
        if (instance == null || instance.highlightLayer < 0)
        {
            return;
        }

        Record existing;
        if (records.TryGetValue(root, out existing))
        {
            // The winning style can change here, so the values are rewritten. For example, counts
            // of Interact 0 and Warn 1 become 1 and 1 after Show(root, Interact), and the root
            // switches from red to the material colour.
            existing.counts[(int)style]++;
            instance.ApplyStyle(existing);
            return;
        }

        Record record = new Record();
        record.counts[(int)style] = 1;
        HighlightBoost boost = root.GetComponent<HighlightBoost>();
        record.boost = boost != null ? boost.strength : 1f;
        instance.MoveRenderersToHighlightLayer(root, record);
        records[root] = record;
        instance.ApplyStyle(record);
    }

    public static void Hide(GameObject root)
    {
        Hide(root, Style.Interact);
    }

    public static void Hide(GameObject root, Style style)
    {
        // ReferenceEquals, unlike Unity's == null, is false for a destroyed root that is still a
        // key in the table, so that root's record can still be found and undone.
        if (ReferenceEquals(root, null))
        {
            return;
        }

        Record record;
        if (!records.TryGetValue(root, out record))
        {
            return;
        }

        // Clamped so that an extra Hide cannot drive a count below zero. For example, with
        // Interact 0 and Warn 1, Hide(root, Interact) leaves both as they are and the red glow is
        // rewritten.
        record.counts[(int)style] = Mathf.Max(0, record.counts[(int)style] - 1);
        if (AnyCount(record))
        {
            if (instance != null)
            {
                instance.ApplyStyle(record);
            }
            return;
        }

        // Last holder gone: put every object back on its own layer and
        // drop the per-renderer values.
        for (int i = 0; i < record.objects.Count; i++)
        {
            if (record.objects[i] != null)
            {
                // Null checks skip objects destroyed while highlighted. Their entries go away with
                // the record.
                record.objects[i].layer = record.originalLayers[i];
            }
        }
        foreach (Renderer renderer in record.renderers)
        {
            if (renderer != null)
            {
                // Passing null removes the per-renderer values, so the renderer draws with its own
                // material again.
                renderer.SetPropertyBlock(null);
            }
        }
        records.Remove(root);
    }

    static bool AnyCount(Record record)
    {
        foreach (int count in record.counts)
        {
            if (count > 0)
            {
                return true;
            }
        }
        return false;
    }

    // The first style with a holder, in declaration order.
    static Style EffectiveStyle(Record record)
    {
        for (int i = 0; i < record.counts.Length; i++)
        {
            if (record.counts[i] > 0)
            {
                return (Style)i;
            }
        }
        return Style.Interact;
    }

    static void EnsureInstance()
    {
        if (instance != null)
        {
            return;
        }
        // A component already in the scene is preferred over creating a fresh one.
        instance = Object.FindFirstObjectByType<InteractionHighlight>();
        if (instance == null)
        {
            instance = new GameObject("InteractionHighlight").AddComponent<InteractionHighlight>();
        }
    }

    void MoveRenderersToHighlightLayer(GameObject root, Record record)
    {
        // Carried items are usually highlighted on their own. Skipping them keeps a container's
        // highlight from claiming and later restoring their layers.
        bool rootIsCarryable = root.GetComponent<CarryableItem>() != null;
        foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
        {
            if (!(renderer is MeshRenderer) && !(renderer is SkinnedMeshRenderer))
            {
                continue;
            }
            // The true argument also searches inactive parents, and the renderer's own object
            // counts as a parent.
            if (renderer.GetComponentInParent<HighlightExclude>(true) != null)
            {
                continue;
            }
            // A root that is not itself carryable leaves the carryable
            // items inside it alone.
            if (!rootIsCarryable && renderer.GetComponentInParent<CarryableItem>(true) != null)
            {
                continue;
            }

            GameObject target = renderer.gameObject;
            // A renderer already on the layer, for example one claimed by another root's record,
            // is left out. Otherwise Highlight would be noted as its original layer and never
            // undone.
            if (target.layer == highlightLayer)
            {
                continue;
            }
            record.objects.Add(target);
            record.originalLayers.Add(target.layer);
            record.renderers.Add(renderer);
            target.layer = highlightLayer;
        }
    }

    void ApplyStyle(Record record)
    {
        Style style = EffectiveStyle(record);
        Material material = ResolveMaterial();
        if (material == null)
        {
            return;
        }

        Color color = material.GetColor(HighlightColorId);
        // Boost scales only rim and base glow, never the pulse. For example, a material rim
        // strength of 2 with a boost of 1.5 gives 3.
        float rimStrength = material.GetFloat(RimStrengthId) * record.boost;
        float baseGlow = material.GetFloat(BaseGlowId) * record.boost;
        float pulseSpeed = material.GetFloat(PulseSpeedId);
        float pulseAmount = material.GetFloat(PulseAmountId);
        if (style == Style.Warn)
        {
            color = warnColor;
            // The boost still applies to the warning values. With the defaults and a boost of 1.5,
            // rim strength is 6 and base glow is 1.05.
            rimStrength = warnRimStrength * record.boost;
            baseGlow = warnBaseGlow * record.boost;
            pulseSpeed = warnPulseSpeed;
            pulseAmount = warnPulseAmount;
        }

        // One block is created lazily and reused for every renderer. Clear on each pass keeps
        // values from the previous renderer out.
        if (block == null)
        {
            block = new MaterialPropertyBlock();
        }
        foreach (Renderer renderer in record.renderers)
        {
            if (renderer == null)
            {
                continue;
            }
            block.Clear();
            block.SetColor(HighlightColorId, color);
            block.SetFloat(RimStrengthId, rimStrength);
            block.SetFloat(BaseGlowId, baseGlow);
            block.SetFloat(PulseSpeedId, pulseSpeed);
            block.SetFloat(PulseAmountId, pulseAmount);
            renderer.SetPropertyBlock(block);
        }
        record.applied = style;
    }

    void BuildVolume()
    {
        Material material = ResolveMaterial();
        if (material == null)
        {
            return;
        }

        CustomPassVolume volume = gameObject.AddComponent<CustomPassVolume>();
        // A global volume runs the pass for every camera, wherever it stands.
        volume.isGlobal = true;
        volume.injectionPoint = CustomPassInjectionPoint.BeforeTransparent;

        DrawRenderersCustomPass pass = new DrawRenderersCustomPass();
        pass.name = "Interaction Highlight";
        // Selects only the highlight layer's bit. For example, layer 8 gives a mask of 256.
        pass.layerMask = 1 << highlightLayer;
        pass.renderQueueType = CustomPass.RenderQueueType.All;
        pass.overrideMaterial = material;
        pass.overrideMaterialPassName = "ForwardOnly";
        pass.overrideDepthState = true;
        // LessEqual lets the redraw pass on the object's own surface, which sits at exactly the
        // depth already in the buffer, while anything nearer still hides it.
        pass.depthCompareFunction = CompareFunction.LessEqual;
        pass.depthWrite = false;
        volume.customPasses.Add(pass);
    }

    Material ResolveMaterial()
    {
        if (highlightMaterial != null)
        {
            return highlightMaterial;
        }
        // The found or created material is stored in the field, so the lookup runs once per
        // component.
        highlightMaterial = Resources.Load<Material>(MaterialResource);
        if (highlightMaterial != null)
        {
            return highlightMaterial;
        }

        Shader shader = Shader.Find(ShaderName);
        if (shader == null)
        {
            Debug.LogWarning("InteractionHighlight: neither Resources/Highlight/InteractionHighlight nor the shader 'Shader Graphs/InteractionHighlight' was found. Run TidyUp > Launch > Setup Launch Systems.");
            return null;
        }
        highlightMaterial = new Material(shader);
        // A material made from a shader at run time gets the HDRP keywords and settings it needs
        // through ValidateMaterial.
        HDMaterial.ValidateMaterial(highlightMaterial);
        return highlightMaterial;
    }
}
