using System.Collections.Generic;
using UnityEngine;

// On the very first run, sets the display for this machine instead of leaving the player on the
// project's defaults: the desktop's own resolution, fullscreen, and the platform's quality level,
// one step lower when the screen is larger than 1440p (so many more pixels to fill).
public static class AutoGraphicsDefaults
{
    const string DoneKey = "options.autoGraphicsApplied";
    const int LargeScreenPixels = 2560 * 1440;

    public static bool ApplyOnFirstRun()
    {
        if (PlayerPrefs.GetInt(DoneKey, 0) != 0)
        {
            return false;
        }

        Resolution desktop = Screen.currentResolution;
        int level = QualitySettings.GetQualityLevel();
        if (desktop.width * desktop.height > LargeScreenPixels)
        {
            level = Mathf.Max(0, level - 1);
        }

        GameOptions.Resolution = new Vector2Int(desktop.width, desktop.height);
        GameOptions.Fullscreen = true;
        GameOptions.QualityLevel = level;

        PlayerPrefs.SetInt(DoneKey, 1);
        PlayerPrefs.Save();
        return true;
    }

    // e.g. "Graphics set for this machine: 1920 x 1080, High. You can change them in Options."
    public static string PlayerFacingSummary()
    {
        Vector2Int size = GameOptions.Resolution;
        var names = new List<string>(GameOptions.QualityLevelNames());
        int level = GameOptions.QualityLevel;
        string quality = level < names.Count ? names[level] : level.ToString();
        return GameText.Get("options.autoGraphics", size.x, size.y, quality);
    }
}
