/*
 * Checks GameInputs key rebinding and how it is stored in PlayerPrefs, and GameOptions applying
 * input, display and audio settings and reading them back after an engine reset under a German
 * culture. Also checks GameLanguage choosing a language and GameText looking up strings with
 * fallbacks. Bindings are read back by id through KeyPath, so the asserts check the path the game
 * acts on rather than only the stored string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using Xunit;

public class SettingsRulesTests : GameTest
{
    static GameInputs Inputs()
    {
        // Creates the GameInputs instance if none exists. After Engine.Reset a call builds a fresh
        // one that reads saved bindings.
        GameInputs.EnsureExists();
        return GameInputs.Instance;
    }

    /// <summary>
    /// Looks a binding up by id; First throws if no binding has that id.
    /// </summary>
    static GameInputs.KeyBinding Binding(string id) => GameInputs.Instance.KeyBindings.First(b => b.id == id);
    static string KeyOf(string id) => GameInputs.Instance.KeyPath(Binding(id));

    [Fact]
    public void Rebind_SwapsAClashingKey_SavesOnlyChanges_AndDrivesTheAction()
    {
        var inputs = Inputs();
        // paint's default key is f and drop's is q, so taking f for drop swaps paint onto q.
        inputs.Rebind(Binding("drop"), "<Keyboard>/f");
        Assert.Equal("<Keyboard>/f", KeyOf("drop"));
        Assert.Equal("<Keyboard>/q", KeyOf("paint"));
        // Both bindings now differ from their defaults, so both are stored.
        Assert.Equal("<Keyboard>/f", PlayerPrefs.GetString("bind_drop"));
        Assert.Equal("<Keyboard>/q", PlayerPrefs.GetString("bind_paint"));
        Assert.Equal("<Keyboard>/f", GameInputs.ReboundKeyPath("drop"));

        // Pressing f fires drop and not paint, so the action follows the new key.
        InputFeed.Press("<Keyboard>/f");
        Engine.Step();
        Assert.True(inputs.DropPressed);
        Assert.False(inputs.PaintPressed);

        // Only keyboard and mouse paths are taken.
        inputs.Rebind(Binding("drop"), "<Gamepad>/buttonSouth");
        Assert.Equal("<Keyboard>/f", KeyOf("drop"));

        // Swapping back to the shipped keys forgets both.
        inputs.Rebind(Binding("paint"), "<Keyboard>/f");
        Assert.Equal("<Keyboard>/q", KeyOf("drop"));
        Assert.Null(GameInputs.ReboundKeyPath("paint"));
        // An empty string means the stored entry is gone.
        Assert.Equal("", PlayerPrefs.GetString("bind_drop"));
        Assert.Equal("", PlayerPrefs.GetString("bind_paint"));
    }

    [Fact]
    public void ResetKeyBindings_RestoresEveryDefault_AndForgetsThem()
    {
        var inputs = Inputs();
        inputs.Rebind(Binding("moveUp"), "<Keyboard>/i");
        inputs.Rebind(Binding("photo"), "<Mouse>/middleButton");
        inputs.Rebind(Binding("interact"), "<Keyboard>/w");
        // Undoes a plain rebind, a mouse rebind and a swap in one call.
        inputs.ResetKeyBindings();
        Assert.All(inputs.KeyBindings, b => Assert.Equal(b.defaultPath, inputs.KeyPath(b)));
        Assert.All(inputs.KeyBindings, b => Assert.Equal("", PlayerPrefs.GetString("bind_" + b.id)));
    }

    [Fact]
    public void SavedBindings_AreLoaded_UnlessTheyClash()
    {
        // One valid keyboard override and one gamepad path, which loading must ignore.
        PlayerPrefs.SetString("bind_drop", "<Keyboard>/g");
        PlayerPrefs.SetString("bind_focus", "<Gamepad>/buttonSouth");
        Inputs();
        Assert.Equal("<Keyboard>/g", KeyOf("drop"));
        // The gamepad path is skipped, so focus keeps its right-button default.
        Assert.Equal("<Mouse>/rightButton", KeyOf("focus"));
        Assert.DoesNotContain(Log, l => l.Contains("clash"));

        Engine.Reset();
        // f is paint's default, so this saved drop key clashes.
        PlayerPrefs.SetString("bind_drop", "<Keyboard>/f");
        Inputs();
        // The clashing entry is discarded: drop keeps q, paint keeps f, the stored key is removed
        // and the clash is logged.
        Assert.Equal("<Keyboard>/q", KeyOf("drop"));
        Assert.Equal("<Keyboard>/f", KeyOf("paint"));
        Assert.Equal("", PlayerPrefs.GetString("bind_drop"));
        Assert.Contains(Log, l => l.Contains("saved key bindings clash"));
    }

    [Fact]
    public void Options_AreApplied_AndPersistInAnyLocale()
    {
        var culture = CultureInfo.CurrentCulture;
        // German formatting writes decimals with a comma, so the stored floats must read back
        // correctly under any culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var inputs = Inputs();
            var audio = new GameObject("Audio");
            // Adding the component to an inactive object delays its Awake until SetActive(true),
            // so mainMixer is already set when it starts.
            audio.SetActive(false);
            audio.AddComponent<UnwiseAudioManager>().mainMixer = new AudioMixer(UnwiseAudioManager.mixerNames);
            audio.SetActive(true);

            // Setting an option pushes it straight into GameInputs.
            GameOptions.MouseSensitivity = 0.3f;
            GameOptions.GamepadSensitivity = 2f;
            GameOptions.InvertY = true;
            Assert.Equal(0.3f, inputs.mouseSensitivity);
            Assert.Equal(2f, inputs.stickSensitivity);
            Assert.True(inputs.invertLookY);

            GameOptions.Resolution = new Vector2Int(1280, 720);
            GameOptions.Fullscreen = false;
            GameOptions.VSync = false;
            GameOptions.QualityLevel = 0;
            Assert.Equal((1280, 720, false), (UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.Screen.fullScreen));
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            // Quality level 0 also reads back with shadows at 0.
            Assert.Equal(0, GameOptions.Shadows);

            GameOptions.MusicVolume = 0.5f;
            GameOptions.SfxVolume = 0f;
            float db;
            UnwiseAudioManager.instance.mainMixer.GetFloat("Music_Volume", out db);
            // -6.02 dB equals 20·log10(0.5); a volume of 0 sits at the -80 dB floor.
            Assert.Equal(-6.02f, db, 2);
            UnwiseAudioManager.instance.mainMixer.GetFloat("SFX_Volume", out db);
            Assert.Equal(-80f, db);

            GameOptions.WrongBasketAlerts = 7;
            GameOptions.Subtitles = false;
            GameOptions.ShowRunTime = true;
            PlayerPrefs.Save();

            // A new run reads them back and applies them at start-up.
            Engine.Reset();
            Assert.Equal(0.3f, GameOptions.MouseSensitivity);
            Assert.Equal(0.5f, GameOptions.MusicVolume);
            // 7 is stored but reads back as 2 after the reset.
            Assert.Equal(2, GameOptions.WrongBasketAlerts);
            Assert.False(GameOptions.Subtitles);
            Assert.True(GameOptions.ShowRunTime);
            Assert.False(GameOptions.VSync);
            Assert.Equal(new Vector2Int(1280, 720), GameOptions.Resolution);
            Assert.Equal(0.3f, Inputs().mouseSensitivity);
            Assert.True(GameInputs.Instance.invertLookY);
            // Reapplies the stored display options to the screen and quality settings.
            GameOptions.ApplyDisplay();
            Assert.Equal((1280, 720, false, 0), (UnityEngine.Screen.width, UnityEngine.Screen.height, UnityEngine.Screen.fullScreen, QualitySettings.GetQualityLevel()));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Language_OverrideIsKept_UnknownOrStaleCodesReadAsEnglish()
    {
        int changes = 0;
        Action count = () => changes++;
        GameLanguage.Changed += count;
        try
        {
            Assert.Equal("english", GameLanguage.Current);
            GameLanguage.SetOverride("french");
            // Setting the same language twice raises Changed only once.
            GameLanguage.SetOverride("french");
            Assert.Equal(("french", 1), (GameLanguage.Current, changes));
            Assert.Equal("Français", GameLanguage.CurrentInfo.nativeName);
            // An unknown code reads as english and counts as a second change.
            GameLanguage.SetOverride("klingon");
            Assert.Equal(("english", 2), (GameLanguage.Current, changes));

            PlayerPrefs.SetString("language", "french");
            PlayerPrefs.Save();
            Engine.Reset();
            // After a reset, the language saved in PlayerPrefs is the current one.
            Assert.Equal("french", GameLanguage.Current);
            PlayerPrefs.SetString("language", "latin");
            // A saved code that isn't known reads as english, and InfoFor gives the english entry.
            Assert.Equal("english", GameLanguage.Current);
            Assert.Equal("english", GameLanguage.InfoFor("latin").code);
        }
        finally
        {
            GameLanguage.Changed -= count;
            // Puts english back and unhooks the counter so later tests start clean.
            GameLanguage.SetOverride("english");
        }
    }

    [Fact]
    public void Text_FormatsPlaceholders_FallsBackToEnglishThenTheKey()
    {
        // Words of our own, so the rule holds whatever the shipped translations cover.
        string data = Path.Combine(DataFolder, "data");
        Directory.CreateDirectory(Path.Combine(data, "Resources", "Text"));
        File.WriteAllText(Path.Combine(data, "Resources", "Text", "english.txt"),
            "# comment = no\nt.hello = Hello {0}\nt.only = English only\nt.lines = one\\ntwo\nt.time = {0}h {1:00}m\n");
        File.WriteAllText(Path.Combine(data, "Resources", "Text", "french.txt"),
            "t.hello = Bonjour {0}\nt.time = {0}h {2}m\nnot a line\n");
        string shipped = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
        // Points text loading at the folder written above; the old value is put back in finally.
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
        try
        {
            // Switches the language away and back before any lookup, so the lookups below use the
            // tables written above.
            GameLanguage.SetOverride("french");
            GameLanguage.SetOverride("english");
            Assert.Equal("Hello Ann", GameText.Get("t.hello", "Ann"));
            // {1:00} pads 5 to "05".
            Assert.Equal("1h 05m", GameText.Get("t.time", 1, 5));
            Assert.Equal("one\ntwo", GameText.Get("t.lines"));
            // A string that is not a key comes back unchanged; null gives "", and a comment line
            // is not a key.
            Assert.Equal("Plain words", GameText.Get("Plain words"));
            Assert.Equal("", GameText.Get(null));
            Assert.Equal("# comment", GameText.Get("# comment"));

            GameLanguage.SetOverride("french");
            Assert.Equal("Bonjour Ann", GameText.Get("t.hello", "Ann"));
            // A key missing from french falls back to its english text.
            Assert.Equal("English only", GameText.Get("t.only"));
            // A bad placeholder returns the raw text unformatted and logs the key.
            Assert.Equal("{0}h {2}m", GameText.Get("t.time", 1, 5));
            Assert.Contains(Log, l => l.Contains("bad placeholder in 't.time'"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", shipped);
            GameLanguage.SetOverride("french");
            GameLanguage.SetOverride("english");
        }
    }
}
