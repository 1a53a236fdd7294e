/*
 * Drives the front end through host commands and checks what the screen dump, log, save folder and
 * prefs file show afterwards. Each test starts from the clean engine and empty save folder that
 * GameTest sets up, seeds slots with MakeSlot where needed, then loads a scene with Start and
 * steps it with Click, Press and Engine.Run. Lines and Screen re-read the dump on every access, so
 * each assertion sees the frame left by the last step. Slot files count from zero while the screen
 * shows them one higher.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public class FrontEndTests : GameTest
{
    static readonly string Saves = Path.Combine(DataFolder, "saves");
    static string SlotFile(int i) => Path.Combine(Saves, "slot" + i + ".json");
    static string Scene => SceneManager.GetActiveScene().name;
    static string[] Lines => Screen.Split('\n').Select(l => l.Trim()).ToArray();
    // The full label of the first visible line starting with these words.
    static string Row(string start) => Lines.First(l => l.StartsWith(start));
    // The key shown beside a key-binding row.
    static string KeyShown(string row) => Lines[Array.IndexOf(Lines, row) + 1];
    static string Prefs => File.ReadAllText(Path.Combine(DataFolder, "prefs.json"));

    /// <summary>
    /// Saves through the game's own code, with the note as a marker that later tests read back to
    /// tell slots apart. currentSlot is cleared afterwards so the scene started next begins without
    /// one.
    /// </summary>
    static void MakeSlot(int i, string note)
    {
        SaveManager.currentSlot = new SaveSlot { slotIndex = i };
        SaveManager.currentSlot.customKeys["note"] = note;
        Assert.True(SaveManager.Save());
        SaveManager.currentSlot = null;
    }

    // Menus here get a little longer to settle than the base's default.
    static new void Click(string label, float seconds = 0.2f) => GameTest.Click(label, seconds);

    // Runs frames until the condition holds, at most the given seconds.
    static bool RunUntil(Func<bool> done, float seconds)
    {
        // Checks the condition before every step and once more on return, so a condition that
        // already holds costs no frames. The limit is seconds × 60 steps, so 80 s allows 4800.
        for (int i = 0; i < seconds * 60 && !done(); i++) Engine.Step();
        return done();
    }

    static new void Press(string path, float seconds = 0.1f) => GameTest.Press(path, seconds);

    [Fact]
    public void J01_Boot_SplashCardFadesIntoTheFrontEnd()
    {
        // Half a second in, the splash card is up and the log holds the fallback line. Two seconds
        // on, the front end is loaded, but its menu only appears 1.5 s later, once the black fade
        // overlay has left the dump.
        Start("Splash", 0.5f);
        Assert.Contains("Bramblewick Studio", Screen);
        Assert.Contains(Log, l => l.Contains("falling back to text"));
        Engine.Run(2f);
        Assert.Equal("FrontEnd", Scene);
        Assert.DoesNotContain("Bramblewick Studio", Screen);
        Engine.Run(1.5f);
        Assert.Contains("New Game", Screen);
        Assert.DoesNotContain("[black", Screen);
    }

    [Fact]
    public void J02_StorageStartup_SaysSoAndRetries()
    {
        // Replacing the saves folder with a plain file makes folder creation fail, and
        // StorageReady is forced false through reflection so storage starts out not ready. Retry
        // keeps the storage screen up while the file is there; once it is deleted, a Retry given 2
        // s makes the folder and lets the menu through.
        Directory.Delete(Saves);
        File.WriteAllText(Saves, "in the way");
        typeof(SaveManager).GetProperty("StorageReady").SetValue(null, false);
        Start("FrontEnd", 1f);
        Assert.Contains("StorageStartup", Screen);
        Assert.Contains(Log, l => l.Contains("Storage initialization failed"));
        Click("Retry");
        Assert.Contains("Retry", Screen);
        Assert.DoesNotContain("New Game", Screen);

        File.Delete(Saves);
        Click("Retry", 2f);
        Assert.True(SaveManager.StorageReady);
        Assert.True(Directory.Exists(Saves));
        Assert.DoesNotContain("StorageStartup", Screen);
        Assert.Contains("New Game", Screen);
    }

    [Fact]
    public void J03_MainMenu_ShowsWhatApplies()
    {
        Start("FrontEnd", 2f);
        // With no slots, Continue and Load are absent and a graphics note reports 1920 x 1080.
        var first = Lines;
        foreach (var item in new[] { "Petal & Stem", "1.0", "New Game", "Options", "Quit", "Our other game" })
            Assert.Contains(item, first);
        Assert.DoesNotContain("Continue", first);
        Assert.DoesNotContain("Load", first);
        Assert.Contains(first, l => l.StartsWith("Graphics set for this machine: 1920 x 1080"));

        // Engine.Reset keeps the data folder, so the second start sees the slot. Where keeps the
        // screen's order, so Continue must come first and Load must follow New Game, and the
        // graphics note is gone.
        MakeSlot(0, "a");
        Engine.Reset();
        Start("FrontEnd", 2f);
        Assert.Equal(new[] { "Continue", "New Game", "Load", "Options", "Quit", "Our other game" },
            Lines.Where(l => new[] { "Continue", "New Game", "Load", "Options", "Quit", "Our other game" }.Contains(l)));
        Assert.DoesNotContain("Graphics set", Screen);
    }

    [Fact]
    public void J04_NewGame_MakesASlotAndFadesIntoTheShop()
    {
        // With slot 0 taken, New Game makes slot 1. Half a second in, the black fade still covers
        // the front end; two seconds later the shop runs with a fresh slot that is remembered as
        // last selected.
        MakeSlot(0, "old");
        Start("FrontEnd", 2f);
        Click("New Game", 0.5f);
        Assert.Equal("FrontEnd", Scene);
        Assert.Contains("[black", Screen);
        Engine.Run(2f);
        Assert.Equal("FlowerShop", Scene);
        Assert.Equal(1, SaveManager.currentSlot.slotIndex);
        Assert.False(SaveManager.currentSlot.customKeys.ContainsKey("note"));
        Assert.Equal(1, SaveManager.GetLastSelectedSlot());
    }

    [Fact]
    public void J05_Continue_LoadsLastSlot_OrSaysItWillNotRead()
    {
        MakeSlot(0, "zero");
        MakeSlot(1, "one");
        // Slot 1 was saved last, so Continue picks it. Its damaged file brings up the read error
        // instead of a load, and Back restores the menu.
        File.WriteAllText(SlotFile(1), "{ damaged");
        Start("FrontEnd", 2f);
        Click("Continue");
        Assert.Contains("The saved game could not be read.", Lines);
        Assert.DoesNotContain("Continue", Lines);
        Click("Back");
        Assert.Contains("Continue", Lines);
        Assert.Contains("Our other game", Lines);

        // The remembered slot is gone: the first listed one loads.
        File.Delete(SlotFile(1));
        Click("Continue", 2.5f);
        Assert.Equal("FlowerShop", Scene);
        Assert.Equal("zero", SaveManager.currentSlot.customKeys["note"]);
    }

    [Fact]
    public void J06_LoadMenu_ListsDeletesAndLoads()
    {
        MakeSlot(0, "zero");
        MakeSlot(1, "one");
        MakeSlot(2, "two");
        // Pushing slot0's write time an hour ahead puts it first, so the rows run newest first:
        // slot0 as "Slot 1", slot2 as "Slot 3", slot1 as "Slot 2". Substring(0, 6) keeps just that
        // prefix of each row.
        File.SetLastWriteTime(SlotFile(0), DateTime.Now.AddHours(1));
        Start("FrontEnd", 2f);
        Click("Load");
        Assert.Equal(new[] { "Slot 1", "Slot 3", "Slot 2" }, Lines.Where(l => l.StartsWith("Slot")).Select(l => l.Substring(0, 6)));
        Assert.Equal(3, Lines.Count(l => l == "X"));
        Assert.DoesNotContain("1 / 1", Screen);

        // Click takes the first matching label, which is the top row's X, so slot 0 is the one
        // deleted.
        Click("X");
        Assert.False(SaveManager.SlotExists(0));
        Assert.Equal(new[] { "Slot 3", "Slot 2" }, Lines.Where(l => l.StartsWith("Slot")).Select(l => l.Substring(0, 6)));
        Click("Back");
        Assert.Contains("New Game", Screen);
        Click("Load");
        // Row gives the full label of the "Slot 2" row, which is slot 1, so its note "one" is what
        // loads.
        Click(Row("Slot 2"), 2.5f);
        Assert.Equal("FlowerShop", Scene);
        Assert.Equal("one", SaveManager.currentSlot.customKeys["note"]);
    }

    [Fact]
    public void J07_Options_RowsChangeApplyAndPersist()
    {
        Start("FrontEnd", 2f);
        Click("Options");
        Click("Show play time");
        Assert.True(GameOptions.ShowRunTime);

        Click("Audio");
        Assert.Contains("Master volume", Lines);
        // Two steps down select Master volume, which is then marked by "> ". One step left gives
        // 0.9, and the mixer's -0.915 dB equals 20·log10(0.9).
        Press("<Gamepad>/dpad/down");
        Press("<Gamepad>/dpad/down");
        Assert.Contains("> Master volume", Lines);
        Press("<Gamepad>/dpad/left");
        Assert.Equal(0.9f, GameOptions.MasterVolume, 3);
        float db;
        UnwiseAudioManager.instance.mainMixer.GetFloat("Master_Volume", out db);
        Assert.Equal(-0.915f, db, 2);

        // Next tab wraps to Game; the language row retranslates the open menu.
        Press("<Keyboard>/e");
        Assert.Contains("Language", Lines);
        Click("English");
        // Choosing French relabels the open menu at once, Back included. GameText keeps the main
        // menu check independent of language, and afterwards prefs.json holds all three changed
        // settings.
        Click("Français");
        Assert.Equal("french", GameLanguage.Current);
        Assert.Contains("Langue", Lines);
        Assert.DoesNotContain("Language", Lines);
        Click("Retour");
        Assert.Contains(GameText.Get("menu.newGame"), Lines);
        Assert.DoesNotContain("OptionsCanvas", Screen);
        Assert.Contains("\"options.showRunTime\": 1", Prefs);
        Assert.Contains("\"language\": \"french\"", Prefs);
        Assert.Contains("\"options.masterVolume\": \"0.9", Prefs);
    }

    [Fact]
    public void J08_KeyBindings_WaitRefuseSwapResetAndPersist()
    {
        Start("FrontEnd", 2f);
        Click("Options");
        Click("Controls");
        Click("Key Bindings");
        Assert.Equal("Q", KeyShown("Drop"));
        Click("Drop");
        Assert.Contains("Press a key or mouse button for: Drop", Lines);
        Press("<Keyboard>/backquote");
        Assert.Contains("Press a key or mouse button for: Drop", Lines);
        Press("<Keyboard>/escape");
        Assert.Equal("Q", KeyShown("Drop"));
        Assert.Contains("Key Bindings", Lines);

        Click("Drop");
        // Taking F for Drop hands Drop's Q to Paint, whose default is F, as the reset below shows.
        // After two Backs, the binding is stored in prefs.json.
        Press("<Keyboard>/f");
        Assert.Equal("F", KeyShown("Drop"));
        Assert.Equal("Q", KeyShown("Paint"));
        Click("Back");
        Click("Back");
        Assert.Contains("\"bind_drop\": \"<Keyboard>/f\"", Prefs);

        Click("Options");
        Click("Controls");
        Click("Key Bindings");
        Assert.Equal("F", KeyShown("Drop"));
        // Reset restores both keys, and once the menu is left no bind_ entry remains in prefs.
        Click("Reset to defaults");
        Assert.Equal("Q", KeyShown("Drop"));
        Assert.Equal("F", KeyShown("Paint"));
        Click("Back");
        Assert.DoesNotContain("bind_", Prefs);
    }

    [Fact]
    public void J09_Quit_EndsTheGame()
    {
        Start("FrontEnd", 2f);
        Assert.False(Engine.QuitRequested);
        Click("Quit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void J22_Saving_AutosavesFailsRetriesAndSavesOnQuit()
    {
        Start("FrontEnd", 2f);
        Click("New Game", 3f);
        Assert.Equal("FlowerShop", Scene);
        // OnSaved is static, so the counter is removed in finally to keep it out of later tests.
        // The first autosave must come within 80 s, and its Saved notice shows one step later.
        int saves = 0;
        Action count = () => saves++;
        SaveManager.OnSaved += count;
        try
        {
            Assert.True(RunUntil(() => saves == 1, 80f));
        }
        finally
        {
            SaveManager.OnSaved -= count;
        }
        Engine.Step();
        Assert.Contains("Saved", Lines);
        Assert.Contains("\"slotIndex\": 0", File.ReadAllText(SlotFile(0)));

        // A write that fails opens the dialog; Retry succeeds once the way is clear.
        Directory.CreateDirectory(SlotFile(0) + ".tmp");
        // A folder at slot0.json.tmp makes the next write fail. That write comes between 59 and 61
        // s after the first save, and the dialog stops time.
        Assert.False(RunUntil(() => Screen.Contains("could not be saved"), 59f));
        Assert.True(RunUntil(() => Screen.Contains("could not be saved"), 2f));
        Assert.Equal(0f, Time.timeScale);
        // Retry fails again while the folder stands. Once the folder is removed, Retry saves,
        // restores time and leaves slot0.bak.
        Click("Retry");
        Assert.Contains("The game could not be saved.", Screen);
        Directory.Delete(SlotFile(0) + ".tmp");
        Click("Retry");
        Assert.DoesNotContain("could not be saved", Screen);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(File.Exists(Path.Combine(Saves, "slot0.bak")));

        // The quit command saves, so 5 s of play raises the stored play time by 4.9 to 5.5 s.
        float before = JsonUtility.FromJson<SaveSlot>(File.ReadAllText(SlotFile(0))).totalPlayTimeSeconds;
        Engine.Run(5f);
        Do("quit");
        float after = JsonUtility.FromJson<SaveSlot>(File.ReadAllText(SlotFile(0))).totalPlayTimeSeconds;
        Assert.InRange(after - before, 4.9f, 5.5f);
    }
}
