/*
 * Exercises SaveManager's slot files and the console save helpers in a real data folder. Each slot
 * is slotN.json with a slotN.bak holding the previous write. Writes go through a .tmp file, loads
 * fall back to the backup, and malformed or foreign files are refused without touching disk. The
 * tests also cover newest-first slot summaries and the load menu's paging, numbering of new slots,
 * milestone JSON parsing, and ConsoleSavePayload's backup, quota and damaged-file rules.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class SaveRulesTests : GameTest
{
    /// <summary>
    /// Every slot file lives under this folder; SlotFile(3) is saves/slot3.json, and passing ".bak"
    /// gives its backup.
    /// </summary>
    static readonly string Saves = Path.Combine(DataFolder, "saves");
    static string SlotFile(int i, string ext = ".json") => Path.Combine(Saves, "slot" + i + ext);

    // Makes slot i (file written by SaveManager itself) holding one custom key.
    static void MakeSlot(int i, string note, float playSeconds = 0f)
    {
        // Replaces currentSlot outright, so the file written holds only this index, play time and
        // the one note.
        SaveManager.currentSlot = new SaveSlot { slotIndex = i, totalPlayTimeSeconds = playSeconds };
        SaveManager.currentSlot.customKeys["note"] = note;
        Assert.True(SaveManager.Save());
    }

    [Fact]
    public void Save_KeepsBackup_AndFallsBackToIt_WhenPrimaryIsDamaged()
    {
        Assert.Equal(0, SaveManager.CreateNewSlotAndSelect());
        SaveManager.currentSlot.customKeys["note"] = "first";
        Assert.True(SaveManager.Save());
        // A slot's first save has nothing to back up, so no .bak exists yet.
        Assert.False(File.Exists(SlotFile(0, ".bak")));
        SaveManager.currentSlot.customKeys["note"] = "second";
        Assert.True(SaveManager.Save());
        // The second save moves the previous contents into the .bak before writing the new ones.
        Assert.Contains("first", File.ReadAllText(SlotFile(0, ".bak")));

        Assert.True(SaveManager.Load(0));
        Assert.Equal("second", SaveManager.currentSlot.customKeys["note"]);

        // With the primary unparsable, Load succeeds from the backup, returns the older note and
        // logs that it did so.
        File.WriteAllText(SlotFile(0), "{ not json");
        Assert.True(SaveManager.Load(0));
        Assert.Equal("first", SaveManager.currentSlot.customKeys["note"]);
        Assert.Contains(Log, l => l.Contains("loaded backup"));

        // Both damaged: refused, and nothing on disk is touched.
        File.WriteAllText(SlotFile(0, ".bak"), "");
        Assert.False(SaveManager.Load(0));
        Assert.Equal("{ not json", File.ReadAllText(SlotFile(0)));
        // A slot whose files are both damaged still counts as existing.
        Assert.True(SaveManager.SlotExists(0));
    }

    /// <summary>
    /// Each row puts one wrong value into a valid save: an unexpected format version, an index that
    /// doesn't match slot 0, another scene name, a values list shorter than the keys list, a null
    /// record list, or a null key. Load must refuse every one.
    /// </summary>
    [Theory]
    [InlineData("saveFormatVersion", "2")]
    [InlineData("slotIndex", "7")]
    [InlineData("gameSceneName", "\"OtherGame\"")]
    [InlineData("customKeyValues", "[]")]
    [InlineData("flowerRecords", "null")]
    [InlineData("customKeyKeys", "[null]")]
    public void Load_RefusesForeignOrIncompleteFiles(string field, string value)
    {
        MakeSlot(0, "kept");
        var doc = JObject.Parse(File.ReadAllText(SlotFile(0)));
        doc[field] = JToken.Parse(value);
        File.WriteAllText(SlotFile(0), doc.ToString());
        // currentSlot is cleared first, so the assert below shows that a refused load leaves
        // nothing selected.
        SaveManager.currentSlot = null;

        Assert.False(SaveManager.Load(0));
        Assert.Null(SaveManager.currentSlot);
        Assert.Contains(Log, l => l.Contains("Failed to parse save file"));
        Assert.True(File.Exists(SlotFile(0)));
    }

    [Fact]
    public void Summaries_NewestFirst_ThenByIndex_IncludingBackupOnlySlots()
    {
        MakeSlot(0, "a", 60f);
        MakeSlot(1, "b", 120f);
        MakeSlot(2, "c", 3600f);
        // Slot 2 now exists only as a backup.
        File.Move(SlotFile(2), SlotFile(2, ".bak"));
        var t = new DateTime(2025, 1, 1, 12, 0, 0);
        // Slot 1 is an hour newer than the others. Slot 0 and slot 2's backup tie, so the lower
        // index comes first: 1, 0, 2.
        File.SetLastWriteTime(SlotFile(0), t);
        File.SetLastWriteTime(SlotFile(1), t.AddHours(1));
        File.SetLastWriteTime(SlotFile(2, ".bak"), t);
        // Names that aren't slot plus a number are not taken as slots.
        File.WriteAllText(Path.Combine(Saves, "slotX.json"), "{}");
        File.WriteAllText(Path.Combine(Saves, "notes.json"), "{}");

        var list = SaveManager.GetAllSummaries();
        Assert.Equal(new[] { 1, 0, 2 }, list.Select(s => s.index));
        // The play times come from each file, showing each summary was read from its own slot.
        Assert.Equal(new[] { 120f, 60f, 3600f }, list.Select(s => s.totalPlayTimeSeconds));
        Assert.EndsWith("slot2.bak", list[2].path);
        // A backup-only slot can still be loaded.
        Assert.True(SaveManager.Load(2));
    }

    [Fact]
    public void DeleteSlot_RemovesFileAndBackup()
    {
        MakeSlot(0, "a");
        // Saving slot 0 twice leaves a .bak, so DeleteSlot has both files to remove.
        MakeSlot(0, "b");
        MakeSlot(1, "c");
        SaveManager.DeleteSlot(0);
        Assert.False(File.Exists(SlotFile(0)));
        Assert.False(File.Exists(SlotFile(0, ".bak")));
        Assert.False(SaveManager.SlotExists(0));
        Assert.True(SaveManager.AnySaveExists());
        SaveManager.DeleteSlot(1);
        Assert.False(SaveManager.AnySaveExists());
        Assert.Empty(SaveManager.GetAllSummaries());
    }

    [Fact]
    public void NewSlot_TakesNextIndexAfterHighest_AndIsRemembered()
    {
        // An empty saves folder gives index 0.
        Assert.Equal(0, SaveManager.CreateNewSlotAndSelect());
        MakeSlot(0, "a");
        MakeSlot(4, "b");
        // Slot 4 survives only as a backup, yet it still counts as the highest index.
        File.Move(SlotFile(4), SlotFile(4, ".bak"));
        File.WriteAllText(Path.Combine(Saves, "slotX.json"), "{}");

        // The highest index found is 4, so the new slot is 5; slotX.json is not counted.
        Assert.Equal(5, SaveManager.CreateNewSlotAndSelect());
        Assert.Equal(5, SaveManager.currentSlot.slotIndex);
        Assert.Empty(SaveManager.currentSlot.customKeys);
        Assert.Equal(5, SaveManager.GetLastSelectedSlot());
        // The last selected slot is remembered across an engine reset.
        UnityEngine.StandIn.Engine.Reset();
        Assert.Equal(5, SaveManager.GetLastSelectedSlot());
    }

    [Fact]
    public void SaveFailure_KeepsPreviousCheckpoint()
    {
        MakeSlot(0, "kept");
        Assert.True(SaveManager.Load(0));
        SaveManager.currentSlot.customKeys["note"] = "lost";
        // A directory where the temp file goes makes the write fail.
        Directory.CreateDirectory(SlotFile(0) + ".tmp");
        // Save reports failure and logs that the previous checkpoint is kept, leaving slot0.json
        // as it was.
        Assert.False(SaveManager.Save());
        Assert.Contains(Log, l => l.Contains("previous checkpoint is retained"));
        // Throws away the unsaved "lost" note in memory and reads the slot back from disk.
        SaveManager.ReloadFromCheckpoint();
        Assert.Equal("kept", SaveManager.currentSlot.customKeys["note"]);
        Assert.Contains("kept", File.ReadAllText(SlotFile(0)));
    }

    [Fact]
    public void LoadMenu_PagesFiveSlots_AndReflowsAfterDeletes()
    {
        for (int i = 0; i < 7; i++) MakeSlot(i, "s" + i);
        // Slot i is i hours older than slot 0, so newest-first order is slot 0 to 6, shown as Slot
        // 1 to Slot 7.
        for (int i = 0; i < 7; i++) File.SetLastWriteTime(SlotFile(i), new DateTime(2025, 1, 1).AddHours(-i));
        SaveManager.currentSlot = null;
        Start("FrontEnd", 2f);
        // Do returns "" when the click worked; the step lets the screen redraw before it is read.
        Action<string> click = label => { Assert.Equal("", Do("click " + label)); UnityEngine.StandIn.Engine.Step(); };
        click("Load");
        Func<string[]> lines = () => Screen.Split('\n').Select(l => l.Trim()).ToArray();
        // The first six characters, such as "Slot 3", are enough to name each row.
        Func<string[]> slots = () => lines().Where(l => l.StartsWith("Slot")).Select(l => l.Substring(0, 6)).ToArray();
        Assert.Equal(new[] { "Slot 1", "Slot 2", "Slot 3", "Slot 4", "Slot 5" }, slots());
        // Seven slots at five per page give two pages; page 1 has no back arrow.
        Assert.Contains("1 / 2", lines());
        Assert.DoesNotContain("<", lines());

        click(">");
        Assert.Equal(new[] { "Slot 6", "Slot 7" }, slots());
        Assert.Contains("2 / 2", lines());
        // The last page has no forward arrow.
        Assert.DoesNotContain(">", lines());

        // Emptying the last page goes back to the first, which no longer needs paging.
        click("X");
        click("X");
        Assert.Equal(new[] { "Slot 1", "Slot 2", "Slot 3", "Slot 4", "Slot 5" }, slots());
        // With five slots left there is one page, and no page counter is shown.
        Assert.DoesNotContain("1 / 1", lines());
        // Deleting the five remaining slots empties the list.
        for (int i = 0; i < 5; i++) click("X");
        // Header lines starting with "==" and the Graphics line are filtered out, leaving only the
        // menu's own lines.
        Assert.Equal(new[] { "Load", "No saves yet.", "Back" }, lines().Where(l => l.Length > 0 && !l.StartsWith("==") && !l.StartsWith("Graphics")));
        click("Back");
        // With no saves left, the front end no longer offers Continue.
        Assert.DoesNotContain("Continue", lines());
    }

    [Fact]
    public void Milestones_ParseUpgradesAndRefusesBadDocuments()
    {
        // An earned ACH_SHOP_OPEN is read as both started and completed.
        var s = ConsoleMilestoneState.Parse("{\"version\":1,\"earned\":[\"ACH_A\",\"ACH_SHOP_OPEN\"]}");
        Assert.Equal(new[] { "ACH_A", "ACH_SHOP_OPEN" }, s.earned);
        Assert.True(s.campaignCompleted && s.campaignStarted);
        // Completed alone also implies started.
        s = ConsoleMilestoneState.Parse("{\"version\":1,\"earned\":[],\"campaignCompleted\":true}");
        Assert.True(s.campaignStarted);
        var fresh = new ConsoleMilestoneState();
        // Earn returns true only the first time an id is added, and false for a repeat or a blank
        // id.
        Assert.True(fresh.Earn("ACH_B"));
        Assert.False(fresh.Earn("ACH_B"));
        Assert.False(fresh.Earn(" "));
        Assert.False(fresh.campaignStarted);
        // Earning ACH_SHOP_OPEN sets both campaign flags; earned keeps the order of earning.
        Assert.True(fresh.Earn("ACH_SHOP_OPEN"));
        Assert.True(fresh.campaignCompleted && fresh.campaignStarted);
        Assert.Equal(new[] { "ACH_B", "ACH_SHOP_OPEN" }, fresh.earned);

        // Refused documents: empty text, version 2, version given as a string, no earned list, a
        // duplicate id, a blank id, and a 129-character id.
        foreach (var bad in new[]
        {
            "", "{\"version\":2,\"earned\":[]}", "{\"version\":\"1\",\"earned\":[]}", "{\"version\":1}",
            "{\"version\":1,\"earned\":[\"A\",\"A\"]}", "{\"version\":1,\"earned\":[\" \"]}",
            "{\"version\":1,\"earned\":[\"" + new string('k', 129) + "\"]}",
        })
        {
            Assert.Throws<FormatException>(() => ConsoleMilestoneState.Parse(bad));
        }
        // A list of 257 ids is also refused.
        var many = "{\"version\":1,\"earned\":[" + string.Join(",", Enumerable.Range(0, 257).Select(i => "\"K" + i + "\"")) + "]}";
        Assert.Throws<FormatException>(() => ConsoleMilestoneState.Parse(many));
    }

    [Fact]
    public void Payload_KeepsBackup_RespectsQuota_AndKeepsFirstDamagedPrimary()
    {
        string root = Path.Combine(DataFolder, "console");
        Directory.CreateDirectory(root);
        string file = Path.Combine(root, "m.json");
        // The arguments are root, file name, text, a flag and a quota. The first write has no
        // earlier file to back up.
        ConsoleSavePayload.Write(root, "m.json", "one", false, 100);
        Assert.False(File.Exists(Path.Combine(root, "m.bak")));
        // The second write moves "one" into m.bak.
        ConsoleSavePayload.Write(root, "m.json", "two", false, 100);
        Assert.Equal("one", File.ReadAllText(Path.Combine(root, "m.bak")));
        Assert.Equal("two", File.ReadAllText(file));

        // Over the allocation (the new text plus its backup): refused and nothing changes.
        var ex = Assert.Throws<IOException>(() => ConsoleSavePayload.Write(root, "m.json", new string('x', 98), false, 100));
        Assert.Contains("full", ex.Message);
        Assert.Equal("two", File.ReadAllText(file));
        Assert.Equal("one", File.ReadAllText(Path.Combine(root, "m.bak")));
        ConsoleSavePayload.Write(root, "m.json", new string('x', 98), false, 101);
        Assert.Equal("two", File.ReadAllText(Path.Combine(root, "m.bak")));

        // A damaged primary is kept once and never overwritten by later writes.
        File.WriteAllText(file, "broken");
        // With the flag true, the primary "broken" is copied to m.damaged; the write of "four"
        // leaves that copy unchanged.
        ConsoleSavePayload.Write(root, "m.json", "three", true, 1000);
        ConsoleSavePayload.Write(root, "m.json", "four", true, 1000);
        Assert.Equal("broken", File.ReadAllText(Path.Combine(root, "m.damaged")));
        Assert.Equal("four", File.ReadAllText(file));

        // A name that climbs out of root and a null text are both rejected as arguments.
        Assert.Throws<ArgumentException>(() => ConsoleSavePayload.Write(root, "../m.json", "x", false, 1000));
        Assert.Throws<ArgumentException>(() => ConsoleSavePayload.Write(root, "m.json", null, false, 1000));
    }
}
