using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The player's settings, kept in PlayerPrefs. Setting one applies it at once, so the Options menu
// only has to assign; ApplyDisplay/ApplyAudio/ApplyInput put them all back on start-up.
public static class GameOptions
{
    const string Prefix = "options.";

    // ------------------------------------------------------------------ display

    public static bool Fullscreen
    {
        get { return GetBool("fullscreen", true); }
        set { SetBool("fullscreen", value); ApplyDisplay(); }
    }

    // The desktop's own size until the player picks one.
    public static Vector2Int Resolution
    {
        get
        {
            int width = PlayerPrefs.GetInt(Prefix + "resolutionWidth", 0);
            int height = PlayerPrefs.GetInt(Prefix + "resolutionHeight", 0);
            if (width > 0 && height > 0)
            {
                return new Vector2Int(width, height);
            }
            UnityEngine.Resolution desktop = Screen.currentResolution;
            return new Vector2Int(desktop.width, desktop.height);
        }
        set
        {
            PlayerPrefs.SetInt(Prefix + "resolutionWidth", value.x);
            PlayerPrefs.SetInt(Prefix + "resolutionHeight", value.y);
            ApplyDisplay();
        }
    }

    // Each size once (the screen lists one per refresh rate), with the chosen one always among them.
    public static List<Vector2Int> AvailableResolutions()
    {
        var sizes = new List<Vector2Int>();
        foreach (UnityEngine.Resolution resolution in Screen.resolutions)
        {
            var size = new Vector2Int(resolution.width, resolution.height);
            if (!sizes.Contains(size))
            {
                sizes.Add(size);
            }
        }
        if (!sizes.Contains(Resolution))
        {
            sizes.Add(Resolution);
        }
        return sizes;
    }

    public static bool VSync
    {
        get { return GetBool("vsync", true); }
        set { SetBool("vsync", value); ApplyDisplay(); }
    }

    public static int QualityLevel
    {
        get
        {
            int level = PlayerPrefs.GetInt(Prefix + "quality", QualitySettings.GetQualityLevel());
            return Mathf.Clamp(level, 0, Mathf.Max(0, QualitySettings.names.Length - 1));
        }
        set
        {
            PlayerPrefs.SetInt(Prefix + "quality", value);
            ApplyDisplay();
            // Lamps read the shadow rank only when enabled, so tell the ones already lit.
            LampShadowOption.ApplyAll();
        }
    }

    public static IEnumerable<string> QualityLevelNames() => QualitySettings.names;

    // The lamp shadow rank the quality level gives: none on the lowest level, ceiling lamps from
    // the next, every lamp from the one after.
    public static int Shadows => Mathf.Min(QualityLevel, 2);

    public static bool MotionBlur
    {
        get { return GetBool("motionBlur", true); }
        set { SetBool("motionBlur", value); MotionBlurOption.Apply(); }
    }

    public static void ApplyDisplay()
    {
        if (PlatformCapabilities.HasDesktopDisplayOptions)
        {
            Vector2Int size = Resolution;
            Screen.SetResolution(size.x, size.y, Fullscreen);
        }
        QualitySettings.SetQualityLevel(QualityLevel);
        // After the level, which carries a vSync setting of its own.
        QualitySettings.vSyncCount = VSync ? 1 : 0;
    }

    // ------------------------------------------------------------------ controls

    public static float MouseSensitivity
    {
        get { return GetFloat("mouseSensitivity", 0.12f); }
        set { SetFloat("mouseSensitivity", value); ApplyInput(GameInputs.Instance); }
    }

    public static float GamepadSensitivity
    {
        get { return GetFloat("gamepadSensitivity", 1f); }
        set { SetFloat("gamepadSensitivity", value); ApplyInput(GameInputs.Instance); }
    }

    public static bool InvertY
    {
        get { return GetBool("invertY", false); }
        set { SetBool("invertY", value); ApplyInput(GameInputs.Instance); }
    }

    public static void ApplyInput(GameInputs inputs)
    {
        if (inputs == null)
        {
            return;
        }
        inputs.mouseSensitivity = MouseSensitivity;
        inputs.stickSensitivity = GamepadSensitivity;
        inputs.invertLookY = InvertY;
    }

    // ------------------------------------------------------------------ audio (0..1)

    public static float MasterVolume
    {
        get { return GetFloat("masterVolume", 1f); }
        set { SetFloat("masterVolume", value); ApplyAudio(); }
    }

    public static float MusicVolume
    {
        get { return GetFloat("musicVolume", 1f); }
        set { SetFloat("musicVolume", value); ApplyAudio(); }
    }

    public static float SfxVolume
    {
        get { return GetFloat("sfxVolume", 1f); }
        set { SetFloat("sfxVolume", value); ApplyAudio(); }
    }

    public static float AmbienceVolume
    {
        get { return GetFloat("ambienceVolume", 1f); }
        set { SetFloat("ambienceVolume", value); ApplyAudio(); }
    }

    // Each volume goes to its mixer bus (UnwiseAudioManager.mixerNames) as the level fades return to.
    public static void ApplyAudio()
    {
        if (UnwiseAudioManager.instance == null || UnwiseAudioManager.instance.mainMixer == null)
        {
            return;
        }
        UnwiseAudioManager.SetUserBusVolume("Master", ToDecibels(MasterVolume));
        UnwiseAudioManager.SetUserBusVolume("Music", ToDecibels(MusicVolume));
        UnwiseAudioManager.SetUserBusVolume("SFX", ToDecibels(SfxVolume));
        UnwiseAudioManager.SetUserBusVolume("Ambience", ToDecibels(AmbienceVolume));
    }

    // Loudness is heard logarithmically; -80 dB is the mixer's silence.
    static float ToDecibels(float volume)
    {
        return volume <= 0.0001f ? -80f : 20f * (float)System.Math.Log10(volume);
    }

    // ------------------------------------------------------------------ game

    public static bool Subtitles
    {
        get { return GetBool("subtitles", true); }
        set { SetBool("subtitles", value); }
    }

    public static bool ShowRunTime
    {
        get { return GetBool("showRunTime", false); }
        set { SetBool("showRunTime", value); }
    }

    // 0 = until the player has learned, 1 = always, 2 = never (see WrongBasketAlerts).
    public static int WrongBasketAlerts
    {
        get { return Mathf.Clamp(PlayerPrefs.GetInt(Prefix + "wrongBasketAlerts", 0), 0, 2); }
        set { PlayerPrefs.SetInt(Prefix + "wrongBasketAlerts", Mathf.Clamp(value, 0, 2)); }
    }

    public static IEnumerable<string> WrongBasketAlertsNames()
    {
        yield return GameText.Get("options.wrongBasketAlerts.untilLearned");
        yield return GameText.Get("options.wrongBasketAlerts.always");
        yield return GameText.Get("options.wrongBasketAlerts.never");
    }

    // ------------------------------------------------------------------ storage

    static bool GetBool(string name, bool fallback) => PlayerPrefs.GetInt(Prefix + name, fallback ? 1 : 0) != 0;

    static void SetBool(string name, bool value) => PlayerPrefs.SetInt(Prefix + name, value ? 1 : 0);

    // Floats are kept as invariant text so a saved 0.5 reads back the same in every locale.
    static float GetFloat(string name, float fallback)
    {
        float value;
        string saved = PlayerPrefs.GetString(Prefix + name, "");
        return float.TryParse(saved, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
    }

    static void SetFloat(string name, float value)
    {
        PlayerPrefs.SetString(Prefix + name, value.ToString("R", CultureInfo.InvariantCulture));
    }
}
