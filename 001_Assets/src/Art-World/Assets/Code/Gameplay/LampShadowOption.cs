using UnityEngine;

// Gates an authored lamp's shadows on the shadow quality option. A wall
// lamp keeps its authored shadows from shadow rank 2 up, a ceiling lamp
// from rank 1 up; below that the lamp still lights, but casts no shadows.
[RequireComponent(typeof(Light))]
public class LampShadowOption : MonoBehaviour
{
    public enum LampKind
    {
        WallLamp,
        CeilingLamp
    }

    public LampKind kind;

    private Light lamp;
    private LightShadows authoredShadows;
    private bool authoredCached;

    void OnEnable()
    {
        // Edit-mode authoring is exempt: the inspector must be
        // able to change a lamp without the option switching it
        // straight back.
        if (!Application.isPlaying)
        {
            return;
        }
        Apply();
    }

    // Re-applies the option to every lamp in the scene, for when the
    // tier changes without a lamp being enabled to notice.
    public static void ApplyAll()
    {
        foreach (LampShadowOption option in Object.FindObjectsByType<LampShadowOption>(FindObjectsSortMode.None))
        {
            option.Apply();
        }
    }

    void Apply()
    {
        if (lamp == null)
        {
            lamp = GetComponent<Light>();
        }
        // Cached on the first Apply only: reading it again after a low tier had set None would
        // lose the authored value for good.
        if (!authoredCached)
        {
            // The authored setting is the On pole; a light authored
            // without shadows stays at None whatever the tier.
            authoredShadows = lamp.shadows;
            authoredCached = true;
        }

        int minimumRank = kind == LampKind.WallLamp
            ? 2
            : 1;
        // With Shadows at 1, a ceiling lamp keeps its shadows and a wall lamp gets None.
        bool atTier = GameOptions.Shadows >= minimumRank;

        lamp.shadows = atTier ? authoredShadows : LightShadows.None;
    }
}
