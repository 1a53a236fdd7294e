/*
 * Checks three game rules against the simulated engine. GameProgress flags belong to the selected
 * save slot, and only flags that were set are stored there. FlowerSaveSystem records where each
 * flower sits, its tint and what the player carries into a SaveSlot; the slot survives a JSON
 * round trip and is restored into a freshly built world. EndingSequence reports SignReady only
 * when each basket's slots hold its own flower type and the game is not finished. World builds the
 * same scene every time, so the captured flower ids match again on restore.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class ProgressRulesTests : GameTest
{
    [Fact]
    public void GameProgress_KeptPerSlotAndOnlyWhatHappened()
    {
        GameProgress.HasKey = true; // no slot: nothing kept
        Assert.False(GameProgress.HasKey);

        // Creating a slot also selects it, so the flag and note set next belong to slot `first`.
        int first = SaveManager.CreateNewSlotAndSelect();
        GameProgress.HasKey = true;
        GameProgress.MarkNoteRead("mom");
        Assert.True(SaveManager.Save());
        // A newly created slot starts with no progress, so nothing from `first` shows up here.
        int second = SaveManager.CreateNewSlotAndSelect();
        Assert.False(GameProgress.HasKey || GameProgress.NoteRead("mom"));
        GameProgress.TagsPlaced = true;
        Assert.True(SaveManager.Save());

        // Selecting `first` again reads back what was saved there; anything never set in it, such
        // as the dad note or TagsPlaced, stays false.
        Assert.True(SaveManager.SelectSlot(first));
        Assert.True(GameProgress.HasKey && GameProgress.NoteRead("mom"));
        Assert.False(GameProgress.TagsPlaced || GameProgress.NoteRead("dad"));
        // Clearing a flag removes its key from customKeys instead of storing false, so a slot
        // holds only what happened.
        GameProgress.HasKey = false;
        Assert.DoesNotContain("progress.hasKey", SaveManager.currentSlot.customKeys.Keys);
        // TagsPlaced was saved in `second` before switching, so it reads true there while HasKey
        // stays false.
        Assert.True(SaveManager.SelectSlot(second));
        Assert.True(GameProgress.TagsPlaced);
        Assert.False(GameProgress.HasKey);
    }

    // The same world as authored: two baskets, flowers loose where they were placed, a player.
    static (Dictionary<string, CarryableItem> flowers, PlayerCarry carry, FlowerContainer roses, FlowerContainer tulips) World()
    {
        // Gives the tests a FlowerSaveSystem they can reach through FlowerSaveSystem.instance for
        // CaptureInto and ApplyFrom.
        new GameObject("Saves").AddComponent<FlowerSaveSystem>();
        var roses = T6World.Basket("Roses", FlowerType.Rose, 3, "basketRoses");
        roses.transform.position = new Vector3(5f, 0f, 0f);
        var tulips = T6World.Basket("Tulips", FlowerType.Tulip, 2, "basketTulips");
        tulips.transform.position = new Vector3(-5f, 0f, 0f);
        var flowers = new Dictionary<string, CarryableItem>();
        // These ids are what saved flowerRecords are matched by. Flower i starts at (i, 0.5, 3),
        // so d1 starts at (5, 0.5, 3). No basket takes the daisy.
        string[] ids = { "r1", "r2", "r3", "t1", "t2", "d1" };
        FlowerType[] types = { FlowerType.Rose, FlowerType.Rose, FlowerType.Rose, FlowerType.Tulip, FlowerType.Tulip, FlowerType.Daisy };
        for (int i = 0; i < ids.Length; i++)
            flowers[ids[i]] = T6World.Flower(types[i], ids[i], new Vector3(i, 0.5f, 3f));
        var carry = T6World.Player();
        // One step lets the new objects start before a test touches them.
        Engine.Step();
        return (flowers, carry, roses, tulips);
    }

    [Fact]
    public void FlowerSave_CaptureAndRestoreRoundTrip()
    {
        var (f, carry, roses, tulips) = World();
        T6World.Slot();
        // Placing a tulip in the rose basket checks that a mismatched placement is restored as it
        // stands.
        f["t1"].OnPlacedInSlot(roses.slotsParent.GetChild(0), true);   // a wrong one, kept where it is
        f["r1"].OnPlacedInSlot(roses.slotsParent.GetChild(2), true);
        f["r1"].GetComponent<FlowerTint>().ApplySwatch(4);
        // r2 is moved to a loose spot and left to settle, so its captured position is wherever it
        // comes to rest.
        f["r2"].ResetTo(new Vector3(2f, 0.5f, -4f), Quaternion.Euler(0f, 90f, 0f));
        f["d1"].GetComponent<FlowerTint>().ApplySwatch(7);
        // Picked up in this order, r3 then t2; the saved id list keeps that order.
        carry.RestorePickUp(f["r3"]);
        carry.RestorePickUp(f["t2"]);
        Engine.Run(3f); // r2 settles
        Vector3 r2At = f["r2"].transform.position;
        var saved = new SaveSlot();
        FlowerSaveSystem.instance.CaptureInto(saved);
        // Serializing and reparsing shows the captured slot survives JsonUtility as it would on
        // disk.
        saved = JsonUtility.FromJson<SaveSlot>(JsonUtility.ToJson(saved));
        Assert.Equal(new List<string> { "r3", "t2" }, saved.carriedFlowerIds);

        // Reset and rebuild give a world with authored positions again, so every change asserted
        // below comes from ApplyFrom.
        Engine.Reset();
        (f, carry, roses, tulips) = World();
        // d1 was only tinted, never moved, so its authored position is the baseline it must keep.
        Vector3 d1At = f["d1"].transform.position;
        FlowerSaveSystem.instance.ApplyFrom(saved, carry);
        Engine.Run(0.5f);
        Assert.Same(roses.slotsParent.GetChild(0), f["t1"].transform.parent);
        Assert.Same(roses.slotsParent.GetChild(2), f["r1"].transform.parent);
        Assert.Equal(4, f["r1"].GetComponent<FlowerTint>().swatchIndex);
        // Restoring a swatch also sets the renderer's shared material to swatchMaterials[4], not
        // just the index.
        Assert.Same(f["r1"].GetComponent<FlowerTint>().swatchMaterials[4], f["r1"].GetComponent<MeshRenderer>().sharedMaterial);
        // A 0.05 tolerance allows for r2 settling again after restore.
        Assert.True((f["r2"].transform.position - r2At).magnitude < 0.05f);
        Assert.True(f["r2"].IsLoose);
        Assert.Equal(d1At, f["d1"].transform.position);
        // An untouched flower is left dormant rather than woken by the restore.
        Assert.True(f["d1"].IsDormant);
        Assert.Equal(7, f["d1"].GetComponent<FlowerTint>().swatchIndex);
        // CarriedItems lists the last pickup first and t2 is selected, yet GetCarriedSaveIds gives
        // pickup order r3, t2, the same as the saved list.
        Assert.Equal(new[] { f["t2"], f["r3"] }, carry.CarriedItems);
        Assert.Same(f["t2"], carry.Selected);
        Assert.Equal(new List<string> { "r3", "t2" }, carry.GetCarriedSaveIds());
        // t2 is carried, not placed, so the tulip basket stays empty.
        Assert.Equal(0, tulips.OccupiedCount);

        // With no one to carry them, carried flowers come back loose where they were captured.
        Engine.Reset();
        (f, _, _, _) = World();
        FlowerSaveSystem.instance.ApplyFrom(saved, null);
        Assert.True(f["r3"].IsLoose && f["t2"].IsLoose);
        // The loose flower's position equals the one stored in its record.
        Assert.Equal(saved.flowerRecords.First(r => r.id == "t2").position, f["t2"].transform.position);
    }

    [Fact]
    public void Ending_SignReadyOnlyWhenEveryBasketHoldsItsOwn()
    {
        // A slot is selected so that GameProgress.Finished, set at the end, has somewhere to be
        // kept.
        T6World.Slot();
        var ending = new GameObject("Ending").AddComponent<EndingSequence>();
        Engine.Step();
        Assert.False(ending.SignReady); // no baskets at all
        var roses = T6World.Basket("Roses", FlowerType.Rose, 2);
        var tulips = T6World.Basket("Tulips", FlowerType.Tulip, 2);
        T6World.Fill(roses, FlowerType.Rose, FlowerType.Rose);
        // The second tulip slot gets a rose, so one basket holds a wrong flower.
        T6World.Fill(tulips, FlowerType.Tulip, FlowerType.Rose);
        Engine.Run(1f);
        Assert.False(ending.SignReady);

        // Child 0 of the tulip basket's slot 1 is the rose Fill put there.
        var wrong = tulips.slotsParent.GetChild(1).GetChild(0).GetComponent<CarryableItem>();
        wrong.OnDropped(Vector3.zero);
        Engine.Run(1f);
        Assert.False(ending.SignReady); // a slot left empty
        T6World.Flower(FlowerType.Tulip).OnPlacedInSlot(tulips.slotsParent.GetChild(1), true);
        // Waiting recheckSeconds plus a margin gives the ending time to check again and see the
        // corrected basket.
        Engine.Run(ending.recheckSeconds + 0.1f);
        Assert.True(ending.SignReady);

        // Once Finished is set, SignReady is false even though every basket is right.
        GameProgress.Finished = true;
        Assert.False(ending.SignReady);
    }
}
