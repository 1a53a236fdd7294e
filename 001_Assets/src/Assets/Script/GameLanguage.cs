using System;
using System.Collections.Generic;
using UnityEngine;

// The languages the game ships and the one the player reads. The player's choice is kept in PlayerPrefs;
// with none (or one that no longer ships) the game is in English.
public static class GameLanguage
{
    public const string English = "english";
    const string OverrideKey = "language";

    // One shipped language: its code names its files (Resources/Text/<code>), nativeName is how the
    // language calls itself, font the Resources font its text needs.
    public class Info
    {
        public string code;
        public string nativeName;
        public string font;
        public bool rightToLeft;

        public Info(string code, string nativeName, string font, bool rightToLeft)
        {
            this.code = code;
            this.nativeName = nativeName;
            this.font = font;
            this.rightToLeft = rightToLeft;
        }
    }

    static readonly Info[] all =
    {
        new Info(English, "English", RuntimeUI.ChalkFontResource, false),
        new Info("french", "Français", RuntimeUI.ChalkFontResource, false)
    };

    // Raised when the player picks another language, so open text can retranslate.
    public static event Action Changed;

    public static IReadOnlyList<Info> All => all;

    public static string Current
    {
        get
        {
            string chosen = PlayerPrefs.GetString(OverrideKey, "");
            return IndexOf(chosen) >= 0 ? chosen : English;
        }
    }

    public static Info CurrentInfo => InfoFor(Current);

    public static bool IsRightToLeft => CurrentInfo.rightToLeft;

    // Unknown codes read as English, so a stale code never leaves the game without text or font.
    public static Info InfoFor(string code)
    {
        int index = IndexOf(code);
        return all[index >= 0 ? index : 0];
    }

    public static int IndexOf(string code)
    {
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i].code == code)
            {
                return i;
            }
        }
        return -1;
    }

    public static void SetOverride(string code)
    {
        string previous = Current;
        PlayerPrefs.SetString(OverrideKey, IndexOf(code) >= 0 ? code : English);
        if (Current != previous)
        {
            Changed?.Invoke();
        }
    }
}
