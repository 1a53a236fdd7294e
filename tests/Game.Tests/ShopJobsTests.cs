/*
 * Plays the flower-shop scene end to end through the host's text commands and simulated key, mouse
 * and pad presses, then checks the screen text, game-state flags, stored basket paint and the
 * milestones file. The static helpers look up scene objects by name on every call, so after an
 * engine reset and restart they find the new scene's objects. Use aims at a target and presses E,
 * and Sort builds on it to pick up a list of flowers and then place them in one basket. All facts
 * but the first begin with Shop, a direct start into a new slot; the entry and ending facts also
 * reset the engine and start again to check what comes back from the save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The game scene's jobs, played as a person types them at the host.
public class ShopJobsTests : GameTest
{
    /// <summary>
    /// Evaluated on each access, so after Engine.Reset and a new start it returns the current
    /// scene's PlayerCarry rather than one from the earlier run.
    /// </summary>
    static PlayerCarry Carry => Object.FindFirstObjectByType<PlayerCarry>();
    /// <summary>
    /// Inactive objects are included, so hidden items can still be looked up; First throws when no
    /// component of that type has the name, which fails the test at the lookup itself.
    /// </summary>
    static T Named<T>(string name) where T : Component
        => Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(c => c.name == name);
    static CarryableItem Flower(string name) => Named<CarryableItem>(name);
    static FlowerContainer Basket(string name) => Named<FlowerContainer>(name);
    /// <summary>
    /// Reads the colour index a flower currently shows; the paint facts compare it with the swatch
    /// they picked or stored.
    /// </summary>
    static int Swatch(string flower) => Flower(flower).GetComponent<FlowerTint>().swatchIndex;
    /// <summary>
    /// Read from disk on each access, so a check sees unlocks written since the previous read.
    /// </summary>
    static string Achievements => File.ReadAllText(Path.Combine(DataFolder, "milestones", "milestones.json"));

    // Straight into the shop, as a direct start does: a new slot, no intro.
    // Long enough for the first-visit hints to have had their turn.
    static void Shop() => Start("FlowerShop", 15f);

    /// <summary>
    /// The goto must answer with an empty string, so a target that is gone or unreachable stops the
    /// test before E is pressed; elsewhere a removed target answers starting with "No active
    /// object". The seconds value is how long E is held.
    /// </summary>
    static void Use(string target, float seconds = 0.05f)
    {
        Assert.Equal("", Do("goto " + target));
        Press("<Keyboard>/e", seconds);
    }

    /// <summary>
    /// Every flower is picked up first and only then placed, one E press held 0.3 s per flower, so
    /// the list must fit the carry capacity; Sort("Basket_Rose", "Rose_1", "Rose_2") makes two
    /// pickups, then two placing presses at the basket.
    /// </summary>
    static void Sort(string basket, params string[] flowers)
    {
        foreach (string f in flowers) Use(f);
        for (int i = 0; i < flowers.Length; i++) Use(basket, 0.3f);
    }

    [Fact]
    public void J10_Entering_IntroOnFirstEntryThenSavedStateOnResume()
    {
        Start("FrontEnd", 3f);
        Assert.Equal("", Do("click New Game"));
        // Waits at most 300 frames for the HUD canvas, so a front end that never loads fails the
        // next assert instead of hanging.
        for (int i = 0; i < 300 && !Screen.Contains("HudCanvas"); i++) Engine.Step();
        // On the first HUD frame the screen must be fully black; 4.5 s later the black is gone and
        // the intro letter is up.
        Assert.Contains("[black 1.00]", Screen);
        Engine.Run(4.5f);
        Assert.Contains("Dear Auntie", Screen);
        Assert.Contains("Surprise! I came in early", Screen);
        Assert.DoesNotContain("[black", Screen);
        // After 14 more seconds the letter has ended and the first-visit hints are showing.
        Engine.Run(14f);
        Assert.DoesNotContain("Dear Auntie", Screen);
        Assert.Contains("There was a map somewhere", Screen);
        Assert.Contains("Every flower has a basket of its own kind", Screen);

        // Taking the key and a rose and facing the tulip basket gives the save a carried flower, a
        // position and a collected key to restore.
        Use("Key", 0.5f);
        Use("Rose_1");
        Do("goto Basket_Tulip");
        Vector3 pose = Carry.transform.position;
        Assert.True(SaveManager.Save());

        // The engine is reset and the slot cleared before starting again, so what returns must
        // come from the save written above.
        Engine.Reset();
        SaveManager.currentSlot = null;
        Start("FrontEnd", 3f);
        Assert.Equal("", Do("click Continue"));
        for (int i = 0; i < 300 && !Screen.Contains("HudCanvas"); i++) Engine.Step();
        Assert.Contains("[black 1.00]", Screen);
        Engine.Run(4f);
        Assert.DoesNotContain("Dear Auntie", Screen);
        Assert.DoesNotContain("[black", Screen);
        // The player must come back within 0.1 units of the saved position, still holding Rose_1
        // with the count shown as 1 of 15.
        Assert.True((Carry.transform.position - pose).magnitude < 0.1f);
        Assert.Equal("Rose_1", Carry.Selected.name);
        Assert.Contains("Rose\n  1 / 15", Screen);
        // The collected key must not be back in the scene.
        Assert.StartsWith("No active object", Do("goto Key"));
        // Ten more seconds with no basket hint shows a resumed slot does not replay the
        // first-visit hints.
        Engine.Run(10f);
        Assert.DoesNotContain("Every flower has a basket", Screen);
    }

    [Fact]
    public void J11_WalkLookFocus_AndCursorRelocksOnClick()
    {
        Shop();
        var player = Object.FindFirstObjectByType<FirstPersonController>();
        var cam = Carry.viewCamera;
        Vector3 from = player.transform.position;
        // Field of view and yaw are captured before any input so each step is measured against
        // them.
        float fov = cam.fieldOfView, yaw = player.transform.eulerAngles.y;
        Do("hold <Keyboard>/w");
        Engine.Run(1f);
        Do("release <Keyboard>/w");
        Engine.Run(0.5f);
        // One second of W must carry the player more than 1 unit along +z.
        Assert.True(player.transform.position.z - from.z > 1f);
        Do("mouse 200 0");
        Engine.Step();
        Assert.NotEqual(yaw, player.transform.eulerAngles.y);
        // Holding the right button must narrow the view by more than 5 degrees, and releasing it
        // must restore the starting value to two decimal places.
        Do("hold <Mouse>/rightButton");
        Engine.Run(1f);
        Assert.True(cam.fieldOfView < fov - 5f);
        Do("release <Mouse>/rightButton");
        Engine.Run(1f);
        Assert.Equal(fov, cam.fieldOfView, 2);

        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // With the cursor unlocked, mouse motion must leave the yaw unchanged; a left click must
        // lock it again.
        Cursor.lockState = CursorLockMode.None; // the window lost focus
        yaw = player.transform.eulerAngles.y;
        Do("mouse 200 0");
        Engine.Step();
        Assert.Equal(yaw, player.transform.eulerAngles.y);
        Press("<Mouse>/leftButton");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void J12_Carry_PicksUpCyclesPlacesPaintedAndEjects()
    {
        Shop();
        // Capacity 2 means the third pickup is refused with "Your arms are full." and Rose_2 stays
        // loose, while the last flower taken, Tulip_1, is selected.
        Carry.carryCapacity = 2;
        // Storing a solid paint with swatch 4 on the rose basket beforehand means Rose_1 must take
        // swatch 4 when placed.
        BasketPaint.Remember(Basket("Basket_Rose"), FlowerPattern.Mode.Solid, new List<int> { 4 }, 1);
        Use("Rose_1");
        Use("Tulip_1");
        Use("Rose_2");
        Assert.Contains("Your arms are full.", Screen);
        Assert.True(Flower("Rose_2").IsLoose);
        Assert.Equal("Tulip_1", Carry.Selected.name);

        // Down arrow moves the selection from Tulip_1 back to Rose_1.
        Press("<Keyboard>/downArrow");
        Assert.Equal("Rose_1", Carry.Selected.name);
        Use("Basket_Rose", 0.3f);
        // A placed flower is parented under the basket's first slot.
        Assert.Same(Basket("Basket_Rose").slotsParent.GetChild(0), Flower("Rose_1").transform.parent);
        Assert.Equal(4, Swatch("Rose_1"));
        // The tulip is still placed in the rose basket (the hands end up empty) but the warning
        // shows and it takes no paint.
        Use("Basket_Rose", 0.5f);
        Assert.Contains("That basket is for Rose.", Screen);
        Assert.Equal(0, Swatch("Tulip_1"));
        Assert.Empty(Carry.CarriedItems);

        // R takes the wrong flower back, leaving one flower in the basket, and marks the
        // wrong-basket warning as learned; Q then drops it loose.
        Press("<Keyboard>/r");
        Assert.Equal("Tulip_1", Carry.Selected.name);
        Assert.True(WrongBasketAlerts.Learned);
        Assert.Equal(1, Basket("Basket_Rose").OccupiedCount);
        Press("<Keyboard>/q", 1f);
        Assert.Empty(Carry.CarriedItems);
        Assert.True(Flower("Tulip_1").IsLoose);
    }

    [Fact]
    public void J13_Baskets_CompleteCountsAndWarns()
    {
        Shop();
        var tulips = Basket("Basket_Tulip");
        // Reads the basket's base colour, which starts at the unfinished tint and turns white when
        // the basket is complete.
        Color tint() => tulips.GetComponent<MeshRenderer>().material.GetColor("_BaseColor");
        Assert.Equal(tulips.unfinishedTint, tint());
        // Two of three tulips count toward the 2 / 6 total but do not make the basket correctly
        // filled.
        Sort("Basket_Tulip", "Tulip_1", "Tulip_2");
        Assert.Contains("2 / 6 sorted", Screen);
        Assert.False(tulips.IsCorrectlyFilled);

        var roses = Basket("Basket_Rose");
        int highlight = LayerMask.NameToLayer("Highlight");
        // A wrong flower keeps both basket and flower on the highlight layer even after the view
        // moves away, and does not add to the count.
        Sort("Basket_Rose", "Tulip_3");
        Do("goto Note_Uncle");
        Engine.Run(0.5f);
        Assert.Equal(highlight, roses.gameObject.layer);
        Assert.Equal(highlight, Flower("Tulip_3").gameObject.layer);
        Assert.Contains("2 / 6 sorted", Screen);
        // Taking the wrong flower back with R clears the standing highlight.
        Use("Basket_Rose");
        Press("<Keyboard>/r", 0.5f);
        Do("goto Note_Uncle");
        Engine.Run(0.5f);
        Assert.NotEqual(highlight, roses.gameObject.layer);

        // Once learned, a new wrong flower only flashes.
        Press("<Keyboard>/q", 1f);
        // Once the warning is learned, the highlight is there right after placing but gone one
        // second later.
        Sort("Basket_Rose", "Tulip_3");
        Do("goto Note_Uncle");
        Assert.Equal(highlight, roses.gameObject.layer);
        Engine.Run(1f);
        Assert.NotEqual(highlight, roses.gameObject.layer);

        // Moving the tulip to its own basket completes it: 3 / 6, white tint and the first-basket
        // milestone.
        Use("Basket_Rose");
        Press("<Keyboard>/r", 0.5f);
        Use("Basket_Tulip", 0.3f);
        Assert.True(tulips.IsCorrectlyFilled);
        Assert.Contains("Tulip basket complete!", Screen);
        Assert.Contains("3 / 6 sorted", Screen);
        Assert.Equal(Color.white, tint());
        Assert.Contains("ACH_FIRST_BASKET", Achievements);
    }

    // Walks the pad's selection over the paint card's swatch grid (rows of five) and presses it.
    static void PadTo(int swatch)
    {
        // Position in palette order of the selected swatch, or -1 when the selection is not a
        // swatch.
        int At() => System.Array.IndexOf(FlowerPalette.Swatches.Select(w => "Swatch_" + w.name).ToArray(),
            UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.name);
        // Up to four downs to move the selection into the swatch grid.
        for (int i = 0; i < 4 && At() < 0; i++) Press("<Gamepad>/dpad/down");
        // Rows are matched first, then columns; from swatch 1 to 7, row 0 is above row 1 so it
        // presses down, then right until the index matches. Ten presses at most.
        for (int i = 0; i < 10 && At() != swatch; i++)
        {
            int at = At();
            Press("<Gamepad>/dpad/" + (at / 5 > swatch / 5 ? "up" : at / 5 < swatch / 5 ? "down" : at < swatch ? "right" : "left"));
        }
        Press("<Gamepad>/buttonSouth");
    }

    [Fact]
    public void J14_Paint_AppliesRemembersCancelsAndWalksAway()
    {
        Shop();
        // Two roses in the basket, then F opens the paint card for the faced basket, listing the
        // Alternate pattern.
        Sort("Basket_Rose", "Rose_1", "Rose_2");
        Press("<Keyboard>/f");
        Assert.Contains("Alternate", Screen);
        // Choosing Mix and swatch 2 makes a mix of two colours.
        Do("click Mix");
        PadTo(2);
        Assert.Contains("Butter: in the mix of 2", Screen);
        Do("click Reroll");
        Do("click Apply");
        Engine.Step();
        Assert.DoesNotContain("Apply", Screen);
        var roses = Basket("Basket_Rose");
        var colours = new List<int>();
        // The stored paint must be Mix with swatches 0 and 2, plus a seed.
        Assert.True(BasketPaint.TryGet(roses, out var mode, colours, out int seed));
        Assert.Equal(FlowerPattern.Mode.Mix, mode);
        Assert.Equal(new[] { 0, 2 }, colours);
        var layout = new List<int>();
        // The expected layout is recomputed from the stored mode, colours, basket name, slots and
        // seed; after Rose_3 is placed, the flowers in the slots must show that exact layout.
        FlowerPattern.Assign(mode, colours, roses.name, roses.slotsParent.Cast<Transform>().ToList(), seed, layout);
        Sort("Basket_Rose", "Rose_3");
        IEnumerable<int> shown() => roses.slotsParent.Cast<Transform>().Select(t => t.GetChild(0).GetComponent<FlowerTint>().swatchIndex);
        Assert.Equal(layout, shown());

        // Cancel, and walking away, put the colours back.
        foreach (string leave in new[] { "click Cancel", "goto Note_Uncle" })
        {
            // Each pass previews solid swatch 4 on Rose_2, then leaves by Cancel or by looking at
            // the note; either way the card must close and the stored layout come back.
            Do("goto Basket_Rose");
            Press("<Keyboard>/f");
            Do("click Solid");
            PadTo(4);
            Assert.Equal(4, Swatch("Rose_2"));
            Do(leave);
            Engine.Run(0.1f);
            Assert.DoesNotContain("PaintCardCanvas", Screen);
            Assert.Equal(layout, shown());
        }

        // A lone flower in hand gets a colour, no patterns.
        Use("Tulip_1");
        // With the view moved off the basket, F paints the tulip in hand: the card says in hand
        // and offers no Mix.
        Do("mouse 0 -800");
        Engine.Step();
        Press("<Keyboard>/f");
        Assert.Contains("Tulip (in hand)", Screen);
        Assert.DoesNotContain("Mix", Screen);
        PadTo(3);
        Do("click Apply");
        Engine.Step();
        Assert.Equal(3, Swatch("Tulip_1"));
        // Painting a flower in hand stores no paint for its basket.
        Assert.False(BasketPaint.TryGet(Basket("Basket_Tulip"), out _, colours, out _));
    }

    [Fact]
    public void J15_Notes_ReadCollectAndMap()
    {
        Shop();
        var dad = Named<ReadableNote>("Note_Dad");
        // The note's face is drawn from a render texture.
        Assert.IsType<RenderTexture>(dad.GetComponent<MeshRenderer>().material.GetTexture("_BaseColorMap"));
        // Reading the dad note marks it read, Escape closes it, and the note leaves the scene.
        Use("Note_Dad", 0.5f);
        Assert.Contains("Proud of you.", Screen);
        Assert.True(GameProgress.NoteRead("dad"));
        Press("<Keyboard>/escape", 0.5f);
        Assert.DoesNotContain("Proud of you.", Screen);
        Assert.StartsWith("No active object", Do("goto Note_Dad"));

        // The map note opens the viewer and marks the map viewed, but is not recorded as a read
        // note and stays in the scene.
        Use("Note_Map", 0.5f);
        Assert.Contains("NoteViewerCanvas", Screen);
        Press("<Keyboard>/escape", 0.5f);
        Assert.True(GameProgress.MapViewed);
        Assert.False(GameProgress.NoteRead("map"));
        Assert.Equal("", Do("goto Note_Map"));
    }

    [Fact]
    public void J16_KeyLockBoxGloves()
    {
        Shop();
        var box = Named<LockBox>("LockBox");
        // The lid's closed rotation is kept to check it does not move while locked.
        Quaternion shut = box.lid.localRotation;
        Use("LockBox", 1f);
        Assert.Contains("[E]  Locked", Screen);
        Assert.False(box.IsOpen);
        Assert.Equal(shut, box.lid.localRotation);
        Assert.StartsWith("No active object", Do("goto Gloves"));

        // With the key, the box opens and the lid turns; the gloves inside raise the capacity from
        // 15 to 20.
        Use("Key", 0.5f);
        Assert.Contains("Mum's key!", Screen);
        Assert.True(GameProgress.HasKey);
        Use("LockBox", 1f);
        Assert.True(box.IsOpen && GameProgress.LockBoxOpen);
        Assert.NotEqual(shut, box.lid.localRotation);
        Assert.Equal(15, Carry.CarryCapacity);
        Use("Gloves", 0.5f);
        Assert.Contains("Gloves on! You can carry 20 flowers now.", Screen);
        Assert.Equal(20, Carry.CarryCapacity);
        Assert.Contains("ACH_GLOVES", Achievements);
        Use("Note_Mum", 0.5f);
        Assert.Contains("My gardening gloves.", Screen);
    }

    [Fact]
    public void J17_TagBundle_ChoiceTagsEveryBasketOrLeavesIt()
    {
        Shop();
        // Turning the tags down marks them viewed but not placed and puts up no labels; the bundle
        // stays for a second use.
        Use("TagBundle", 0.5f);
        Assert.Contains("A bundle of basket tags", Screen);
        Do("click I'll use the map");
        Engine.Run(0.5f);
        Assert.True(GameProgress.TagsViewed);
        Assert.False(GameProgress.TagsPlaced);
        Assert.DoesNotContain("SpeciesLabel", Screen);
        Use("TagBundle", 0.5f);
        Do("click Tag every basket");
        Engine.Run(0.5f);
        Assert.True(GameProgress.TagsPlaced);
        // Splitting on the canvas header gives one more piece than there are labels, so 2 means
        // two baskets got a tag; the bundle then leaves the scene.
        Assert.Equal(2, Screen.Split("== canvas SpeciesLabel").Length - 1);
        Assert.Contains("  Tulip\n", Screen);
        Assert.StartsWith("No active object", Do("goto TagBundle"));
    }

    [Fact]
    public void J18_PocketWatch_TogglesRunTimer()
    {
        Shop();
        Do("goto PocketWatch");
        Assert.Contains("[E]  Show the time", Screen);
        // The first press shows a 0:00:ss run timer; the second hides it and turns the option off.
        Press("<Keyboard>/e", 1f);
        Assert.Matches(@"\n  0:00:\d\d\n", Screen);
        Assert.Contains("[E]  Hide the time", Screen);
        Press("<Keyboard>/e", 1f);
        Assert.DoesNotMatch(@"0:00:\d\d", Screen);
        Assert.False(GameOptions.ShowRunTime);
    }

    [Fact]
    public void J19_Ending_SignTurnsOnlyWhenAllSorted()
    {
        Shop();
        // With only the roses sorted the sign offers nothing and does not turn.
        Sort("Basket_Rose", "Rose_1", "Rose_2", "Rose_3");
        var sign = Named<DoorSign>("DoorSign");
        Use("DoorSign", 1f);
        Assert.DoesNotContain("Open the shop", Screen);
        Assert.False(sign.Spun || GameProgress.Finished);

        // Once all six flowers are sorted, the sign offers to open the shop.
        Sort("Basket_Tulip", "Tulip_1", "Tulip_2", "Tulip_3");
        Do("goto DoorSign");
        Engine.Run(1f);
        Assert.Contains("[E]  Open the shop", Screen);
        // Opening logs the message, marks the run finished, unlocks the milestone, and within two
        // seconds shows the welcome and a full spin.
        Press("<Keyboard>/e", 1f);
        Assert.Contains("The shop is open.", Log);
        Assert.True(sign.Spun && GameProgress.Finished);
        Assert.Contains("ACH_SHOP_OPEN", Achievements);
        Engine.Run(2f);
        Assert.Contains("The shop is open. Welcome to your first day!", Screen);
        Assert.Contains("6 / 6 sorted", Screen);
        Assert.Equal(1f, sign.SpinProgress);

        // After a restart the finished run keeps the sign turned and offers no prompt.
        Engine.Reset();
        SaveManager.currentSlot = null;
        Shop();
        Assert.True(GameProgress.Finished);
        Assert.True(Named<DoorSign>("DoorSign").Spun);
        Do("goto DoorSign");
        Assert.DoesNotContain("Open the shop", Screen);
    }

    [Fact]
    public void J20_Hud_PromptsCarouselProgressCaptionsAndPlumes()
    {
        Shop();
        // Aiming at a flower shows the pickup prompt; after two pickups the carousel shows the
        // selected kind and 2 of 15.
        Do("goto Rose_1");
        Assert.Contains("[E]  Pick up", Screen);
        Press("<Keyboard>/e");
        Use("Tulip_1");
        Assert.Contains("  Tulip\n  2 / 15\n", Screen);
        Press("<Keyboard>/downArrow");
        Assert.Contains("  Rose\n  2 / 15\n", Screen);
        Do("goto Basket_Rose");
        Assert.Contains("[E]  Place", Screen);

        // Holding Tab shows the still-to-sort list with per-kind counts; releasing it hides the
        // list within 0.2 s.
        Do("hold <Keyboard>/tab");
        Engine.Run(0.5f);
        Assert.Contains("Still to sort", Screen);
        Assert.Contains("Rose      0 / 3", Screen);
        Do("release <Keyboard>/tab");
        Engine.Run(0.2f);
        Assert.DoesNotContain("Still to sort", Screen);

        // One placed leaves five: each loose one left gets a plume, the carried one none.
        Press("<Keyboard>/e", 1f);
        // Plumes are named by the flower they hang under, sorted so the order they are found in
        // does not matter.
        var plumed = Object.FindObjectsByType<ScentPlume>(FindObjectsSortMode.None)
            .Select(p => p.transform.parent.name).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { "Rose_2", "Rose_3", "Tulip_2", "Tulip_3" }, plumed);

        Do("goto DoorSign");
        Assert.DoesNotContain("Ouvert", Screen);
        // A language override shows the French sign text after a single step.
        GameLanguage.SetOverride("french");
        Engine.Step();
        Assert.Contains("Ouvert", Screen);
    }
}
