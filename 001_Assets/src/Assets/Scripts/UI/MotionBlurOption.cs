using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

// "Motion blur" graphics option. Turning it off activates a global scene volume
// that overrides MotionBlur.intensity to 0.
public static class MotionBlurOption
{
    private const float OffVolumePriority = 1000f; // above any map/story volume

    private static GameObject offVolume;

    // The volume is created lazily, the first time the option is off.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    private static void ApplyAtStartup()
    {
        // Applies the saved option once the first scene has loaded.
        Apply();
    }

    public static void Apply()
    {
        // Where there are no desktop display options, the volume is never built or toggled.
        if (!PlatformCapabilities.HasDesktopDisplayOptions)
            return;

        bool off = !GameOptions.MotionBlur;
        // Once built, the volume is only switched on and off, never rebuilt.
        if (off && offVolume == null)
            BuildOffVolume();
        if (offVolume != null)
            offVolume.SetActive(off);
    }

    private static void BuildOffVolume()
    {
        offVolume = new GameObject("MotionBlurOffVolume");
        // Kept across scene loads so one volume serves the whole session.
        Object.DontDestroyOnLoad(offVolume);
        Volume volume = offVolume.AddComponent<Volume>();
        volume.isGlobal = true;
        volume.priority = OffVolumePriority;

        VolumeProfile profile = ScriptableObject.CreateInstance<VolumeProfile>();
        volume.profile = profile;
        // Only intensity is overridden; other motion blur settings still come from lower-priority
        // volumes.
        MotionBlur motionBlur = profile.Add<MotionBlur>(false);
        motionBlur.intensity.Override(0f);
    }
}
