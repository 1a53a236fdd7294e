using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Builds baskets and flowers the way a scene holds them, for the rule tests.
static class T6World
{
    /// <summary>
    /// Slots are split evenly by integer division, so a remainder is dropped (7 slots on 2 rings
    /// makes 6). They are named Name_R{ring}_S{n}, with n counting from 1 across all rings. Ring r
    /// has radius 1 + r and sits 0.2·r·(1 + r) high; for example, 14 slots on 2 rings gives
    /// B_R1_S1..S7 and B_R2_S8..S14.
    /// </summary>
    public static FlowerContainer Basket(string name, FlowerType type, int slots, string id = null, int rings = 1)
    {
        var go = new GameObject(name);
        go.AddComponent<MeshRenderer>();
        var basket = go.AddComponent<FlowerContainer>();
        basket.acceptedType = type;
        // Without an id the basket has no SaveId, which the paint tests use as an anonymous
        // basket.
        if (id != null) go.AddComponent<SaveId>().id = id;
        var parent = new GameObject("Slots").transform;
        parent.SetParent(go.transform, false);
        basket.slotsParent = parent;
        int perRing = slots / rings;
        for (int r = 0; r < rings; r++)
            for (int s = 0; s < perRing; s++)
            {
                // Made in reverse angular order so only the angle can decide the walk round the ring.
                float a = Mathf.PI - 0.1f - 2f * Mathf.PI * s / perRing;
                var slot = new GameObject(name + "_R" + (r + 1) + "_S" + (r * perRing + s + 1)).transform;
                slot.SetParent(parent, false);
                slot.localPosition = new Vector3(Mathf.Sin(a), 0.2f * r, Mathf.Cos(a)) * (1f + r);
            }
        return basket;
    }

    public static CarryableItem Flower(FlowerType type, string id = null, Vector3 at = default)
    {
        var go = new GameObject(type + (id ?? ""));
        go.transform.position = at;
        go.AddComponent<MeshRenderer>();
        var stem = go.AddComponent<CapsuleCollider>();
        stem.radius = 0.1f;
        stem.height = 1f;
        var flower = go.AddComponent<CarryableItem>();
        flower.flowerType = type;
        if (id != null) go.AddComponent<SaveId>().id = id;
        var tint = go.AddComponent<FlowerTint>();
        // One swatch material per palette colour, for FlowerTint to choose from.
        tint.swatchMaterials = Enumerable.Range(0, FlowerPalette.Count)
            .Select(i => new Material(Shader.Find("Standard")) { name = "swatch" + i }).ToArray();
        return flower;
    }

    public static void Fill(FlowerContainer basket, params FlowerType[] types)
    {
        // One new flower per listed type goes into the slots in child order, starting from the
        // first.
        for (int i = 0; i < types.Length; i++)
            Flower(types[i]).OnPlacedInSlot(basket.slotsParent.GetChild(i), true);
    }

    // A player as the scene holds one: camera at eye height looking along +z, a hold marker.
    public static PlayerCarry Player()
    {
        var go = new GameObject("Player");
        go.layer = LayerMask.NameToLayer("Player");
        var cam = new GameObject("Camera").AddComponent<Camera>();
        cam.transform.SetParent(go.transform, false);
        cam.transform.localPosition = Vector3.up;
        var hold = new GameObject("Hold").transform;
        hold.SetParent(cam.transform, false);
        var carry = go.AddComponent<PlayerCarry>();
        carry.viewCamera = cam;
        carry.holdMarker = hold;
        GameInputs.EnsureExists();
        Cursor.lockState = CursorLockMode.Locked;
        return carry;
    }

    /// <summary>
    /// Two frames pass after the key is fed before the caller reads state.
    /// </summary>
    public static void Press(string key)
    {
        InputFeed.Press(key);
        Engine.Step();
        Engine.Step();
    }

    public static void Slot()
    {
        // A fresh, empty slot; saved state such as basket paint is only kept while a slot exists.
        SaveManager.currentSlot = new SaveSlot();
    }
}

public class FlowerRulesTests : GameTest
{
    static int Count(List<string> log, string line) => log.Count(l => l.Contains(line));

    [Fact]
    public void Container_RecountsAndAnnouncesEachCompletion()
    {
        var basket = T6World.Basket("Roses", FlowerType.Rose, 3);
        // One frame lets the basket start and apply its unfinished tint.
        Engine.Step();
        Color baseColor() => basket.GetComponent<MeshRenderer>().material.GetColor("_BaseColor");
        Assert.Equal(basket.unfinishedTint, baseColor());
        var roses = new[] { T6World.Flower(FlowerType.Rose), T6World.Flower(FlowerType.Rose), T6World.Flower(FlowerType.Rose) };
        var tulip = T6World.Flower(FlowerType.Tulip);
        Assert.True(basket.TryPlaceFlower(roses[0]));
        // Any type is accepted while a slot is free; only a full basket refuses, as the fourth
        // flower shows.
        Assert.True(basket.TryPlaceFlower(tulip));
        Assert.True(basket.TryPlaceFlower(roses[1]));
        Assert.False(basket.TryPlaceFlower(roses[2]));
        Assert.True(basket.IsFull);
        Engine.Run(0.3f);
        // After the recount: two roses right, the tulip wrong, so the basket holds flowers but is
        // not correctly filled.
        Assert.Equal((2, 1, true, false), (basket.CorrectlyPlacedCount, basket.WrongFlowerCount, basket.HoldsAnyFlower, basket.IsCorrectlyFilled));
        Assert.Same(tulip, basket.WrongFlowers[0]);

        // The wrong flower out, a rose into the slot it freed: complete, announced once, authored colour back.
        tulip.OnDropped(Vector3.zero);
        // The tulip was placed second, so the freed slot is child 1.
        Assert.Same(basket.slotsParent.GetChild(1), basket.FindFirstEmptySlot());
        basket.TryPlaceFlower(roses[2]);
        Engine.Run(0.5f);
        Assert.True(basket.IsCorrectlyFilled);
        Assert.Equal(0, basket.WrongFlowerCount);
        Assert.Equal(Color.white, baseColor());
        Assert.Equal(1, Count(Log, "Rose basket correctly filled."));

        // Emptied and refilled to the same state, it fires again.
        roses[0].OnDropped(Vector3.zero);
        // A requested recount takes effect on the next frame.
        basket.RequestRecount();
        Engine.Step();
        Assert.False(basket.IsCorrectlyFilled);
        Assert.Equal(basket.unfinishedTint, baseColor());
        basket.TryPlaceFlower(roses[0]);
        Engine.Step();
        // The log now holds two announcements: the refill counts as a new completion.
        Assert.Equal(2, Count(Log, "Rose basket correctly filled."));
    }

    [Fact]
    public void Container_FilledByRestoreOrAtLoadIsNotAnnounced()
    {
        var loaded = T6World.Basket("Tulips", FlowerType.Tulip, 2);
        // Filled before the first frame, as a loaded scene would be.
        T6World.Fill(loaded, FlowerType.Tulip, FlowerType.Tulip);
        var restored = T6World.Basket("Daisies", FlowerType.Daisy, 2);
        Engine.Run(0.2f);
        T6World.Fill(restored, FlowerType.Daisy, FlowerType.Daisy);
        // Filled after the basket has started, then refreshed as a restore would be. Neither fill
        // may be announced.
        restored.RefreshAfterRestore();
        Engine.Run(0.3f);
        Assert.True(loaded.IsCorrectlyFilled);
        Assert.True(restored.IsCorrectlyFilled);
        Assert.DoesNotContain(Log, l => l.Contains("correctly filled"));
    }

    [Fact]
    public void BasketPaint_RemembersPerBasketInTheSlot()
    {
        var a = T6World.Basket("A", FlowerType.Rose, 2, "basketA");
        var b = T6World.Basket("B", FlowerType.Tulip, 2, "basketB");
        var anonymous = T6World.Basket("C", FlowerType.Daisy, 2);
        var colours = new List<int>();
        BasketPaint.Remember(a, FlowerPattern.Mode.Bands, new List<int> { 4, 2 }, 9);
        // With no save slot, Remember keeps nothing.
        Assert.False(BasketPaint.TryGet(a, out _, colours, out _)); // no slot: nothing kept

        T6World.Slot();
        BasketPaint.Remember(a, FlowerPattern.Mode.Bands, new List<int> { 4, 2 }, 9);
        BasketPaint.Remember(b, FlowerPattern.Mode.Alternate, new List<int> { 7 }, -3);
        // A basket with no SaveId is not stored, so TryGet fails for it below.
        BasketPaint.Remember(anonymous, FlowerPattern.Mode.Mix, new List<int> { 1 }, 1);
        BasketPaint.Remember(b, FlowerPattern.Mode.Mix, new List<int>(), 5); // no colours: the old pick stays
        Assert.True(BasketPaint.TryGet(a, out var mode, colours, out int seed));
        Assert.Equal("Bands 9 4,2", $"{mode} {seed} {string.Join(",", colours)}");
        Assert.True(BasketPaint.TryGet(b, out mode, colours, out seed));
        Assert.Equal("Alternate -3 7", $"{mode} {seed} {string.Join(",", colours)}");
        Assert.False(BasketPaint.TryGet(anonymous, out _, colours, out _));
        // Stored as Mode|seed|colours, with the colours comma-joined.
        Assert.Equal("Bands|9|4,2", SaveManager.currentSlot.customKeys["basketPaint.basketA"]);
    }

    [Theory]
    [InlineData("Mix|3|1,x,99,-1,5", true, "1,5")]
    [InlineData("Alternate|0|2", true, "2")]
    [InlineData("Stripes|3|1", false, "")]
    [InlineData("Mix|three|1", false, "")]
    [InlineData("Mix|3", false, "")]
    [InlineData("Mix|3|1|2", false, "")]
    [InlineData("Mix|3|99,x", false, "")]
    [InlineData("", false, "")]
    public void BasketPaint_ParsesOnlyWellFormedPicks(string stored, bool ok, string expected)
    {
        // Only two cases need to hold for TryGet to succeed: one integer seed, and at least one
        // usable colour. Entries that do not parse or fall out of range are dropped ("1,x,99,-1,5"
        // gives 1,5). It also needs a known mode and exactly three fields, and the list is cleared
        // first (the 8 is gone).
        var basket = T6World.Basket("A", FlowerType.Rose, 2, "basketA");
        T6World.Slot();
        SaveManager.currentSlot.customKeys["basketPaint.basketA"] = stored;
        var colours = new List<int> { 8 };
        Assert.Equal(ok, BasketPaint.TryGet(basket, out _, colours, out _));
        if (ok) Assert.Equal(expected, string.Join(",", colours));
    }

    static List<Transform> Slots(FlowerContainer basket) => basket.slotsParent.Cast<Transform>().ToList();

    static List<int> Assign(FlowerPattern.Mode mode, FlowerContainer basket, int seed, params int[] swatches)
    {
        // Pre-filled so the test proves Assign clears the list; the result holds one swatch per
        // slot, in child order.
        var result = new List<int> { 42 };
        FlowerPattern.Assign(mode, swatches.ToList(), basket.name, Slots(basket), seed, result);
        return result;
    }

    // Slot indices of one ring in order round the circle (made in reverse, see T6World.Basket).
    static List<int> Ring(FlowerContainer basket, int ring, int perRing)
        => Enumerable.Range(0, perRing).Select(s => ring * perRing + perRing - 1 - s).ToList();

    [Fact]
    public void Pattern_SolidAndFallbacksFillEverySlot()
    {
        var basket = T6World.Basket("B", FlowerType.Rose, 6, rings: 2);
        // Solid takes the first swatch; Mix with one swatch fills with it; Bands with none falls
        // back to the palette's Natural.
        Assert.Equal(Enumerable.Repeat(3, 6), Assign(FlowerPattern.Mode.Solid, basket, 1, 3, 5, 7));
        Assert.Equal(Enumerable.Repeat(5, 6), Assign(FlowerPattern.Mode.Mix, basket, 1, 5));
        Assert.Equal(Enumerable.Repeat(FlowerPalette.Natural, 6), Assign(FlowerPattern.Mode.Bands, basket, 1));
        var none = new List<int> { 1 };
        FlowerPattern.Assign(FlowerPattern.Mode.Mix, new List<int> { 1, 2 }, "B", new List<Transform>(), 1, none);
        // No slots gives an empty result, not the old contents.
        Assert.Empty(none);
    }

    [Fact]
    public void Pattern_BandsFollowRingsAndAlternateWindsRoundEachRing()
    {
        var basket = T6World.Basket("B", FlowerType.Rose, 12, rings: 3);
        var bands = Assign(FlowerPattern.Mode.Bands, basket, 1, 2, 6);
        // Rings take swatches in turn starting from the second: ring 0 gets 6, ring 1 gets 2 and
        // ring 2 gets 6.
        Assert.Equal(new[] { 6, 6, 6, 6, 2, 2, 2, 2, 6, 6, 6, 6 }, bands);
        var alt = Assign(FlowerPattern.Mode.Alternate, basket, 1, 2, 6, 8);
        int[] sw = { 2, 6, 8 };
        for (int ring = 0; ring < 3; ring++)
        {
            var order = Ring(basket, ring, 4);
            for (int place = 0; place < 4; place++)
                Assert.Equal(sw[(place + ring + 1) % 3], alt[order[place]]);
        }
    }

    [Fact]
    public void Pattern_MixHasNoClumpsAndTheSeedDecides()
    {
        // Seven slots per ring, an odd count, so the wrap from the last slot back to the first is
        // also checked for clumps.
        var basket = T6World.Basket("Mixed", FlowerType.Rose, 14, rings: 2);
        var layouts = new HashSet<string>();
        for (int seed = 0; seed < 25; seed++)
        {
            var mix = Assign(FlowerPattern.Mode.Mix, basket, seed, 1, 4, 9);
            // The same seed must give the same layout.
            Assert.Equal(mix, Assign(FlowerPattern.Mode.Mix, basket, seed, 1, 4, 9));
            Assert.All(mix, s => Assert.Contains(s, new[] { 1, 4, 9 }));
            for (int ring = 0; ring < 2; ring++)
            {
                var order = Ring(basket, ring, 7);
                for (int p = 0; p < 7; p++)
                    Assert.NotEqual(mix[order[p]], mix[order[(p + 1) % 7]]);
            }
            layouts.Add(string.Join(",", mix));
        }
        Assert.True(layouts.Count > 5);
    }

    [Theory]
    [InlineData("Basket_R6_S13", true, 6)]
    [InlineData("Rose_R12", true, 12)]
    [InlineData("Rose_Rim_S2", false, 0)]
    [InlineData("Slot3", false, 0)]
    public void Carryable_SlotRingParsedFromName(string name, bool ok, int ring)
    {
        // The digits must follow "_R" directly; on failure the ring is 0.
        Assert.Equal(ok, CarryableItem.TryParseSlotRing(name, out int got));
        Assert.Equal(ring, got);
    }

    [Fact]
    public void Carryable_BendVariantFollowsHandAndRingClamped()
    {
        var flower = T6World.Flower(FlowerType.Lavender);
        flower.heldBendVariant = 1;
        var bend = new GameObject("Bend").transform;
        bend.SetParent(flower.transform, false);
        var variants = Enumerable.Range(1, 3).Select(i => new GameObject("Bend_" + i)).ToArray();
        foreach (var v in variants) v.transform.SetParent(bend, false);
        new GameObject("Bend_5").transform.SetParent(bend, false);
        bool[] Shown() => variants.Select(v => v.activeSelf).ToArray();

        // Only Bend_1 to Bend_3 under the child named Bend count, so Bend_5 is left out. Lone has
        // no Bend child, so it finds none.
        Assert.Equal(variants, CarryableItem.FindBendVariants(flower.transform));
        var lone = new GameObject("Lone");
        new GameObject("Lone_1").transform.SetParent(lone.transform, false);
        Assert.Empty(CarryableItem.FindBendVariants(lone.transform));

        var hand = new GameObject("Hand").transform;
        flower.OnPickedUp(hand);
        // Held, the flower shows heldBendVariant, index 1.
        Assert.Equal(new[] { false, true, false }, Shown());
        var basket = T6World.Basket("B", FlowerType.Lavender, 6, rings: 3);
        // Child 5 is B_R3_S6, so ring 3 picks index 2, the last variant.
        flower.OnPlacedInSlot(basket.slotsParent.GetChild(5), true); // ring 3 -> the last variant
        Assert.Equal(new[] { false, false, true }, Shown());
        // Out-of-range indices are clamped: -4 gives the first variant and 9 the last.
        flower.ApplyBendVariant(-4);
        Assert.Equal(new[] { true, false, false }, Shown());
        var unnamed = new GameObject("Slot").transform;
        // A slot name with no ring leaves the current variant as it is.
        flower.OnPlacedInSlot(unnamed, true);
        Assert.Equal(new[] { true, false, false }, Shown());
        flower.ApplyBendVariant(9);
        Assert.Equal(new[] { false, false, true }, Shown());
        flower.OnDropped(Vector3.zero);
        // A dropped flower shows the first variant.
        Assert.Equal(new[] { true, false, false }, Shown());
    }

    [Fact]
    public void Carry_CapacityRisesWithGlovesAndSelectionCycles()
    {
        T6World.Slot();
        var carry = T6World.Player();
        carry.carryCapacity = 2;
        carry.carryCapacityWithGloves = 3;
        // Spread along +z in front of the eye-height camera, so the nearest loose flower is aimed
        // at first.
        var flowers = Enumerable.Range(0, 4).Select(i => T6World.Flower(FlowerType.Rose, "f" + i, new Vector3(0f, 1f, 1f + 0.8f * i))).ToArray();
        Engine.Step();
        for (int i = 0; i < 3; i++) T6World.Press("<Keyboard>/e");
        // The third press finds the arms full at capacity 2. CarriedItems lists the newest first.
        Assert.Equal(new[] { flowers[1], flowers[0] }, carry.CarriedItems);
        Assert.True(carry.IsArmsFull);
        Assert.Same(flowers[2], carry.AimedItem);
        Assert.True(flowers[2].IsLoose);

        GameProgress.HasGloves = true;
        // The capacity follows the gloves flag at once, with no further frame.
        Assert.Equal(3, carry.CarryCapacity);
        Assert.False(carry.IsArmsFull);
        T6World.Press("<Keyboard>/e");
        T6World.Press("<Keyboard>/e");
        Assert.Equal(new[] { flowers[2], flowers[1], flowers[0] }, carry.CarriedItems);
        // One more fits at capacity 3, and the next press leaves f3 loose.
        Assert.True(flowers[3].IsLoose);

        // Down walks to older flowers and wraps; up goes back.
        var seen = new List<CarryableItem> { carry.Selected };
        for (int i = 0; i < 3; i++) { T6World.Press("<Keyboard>/downArrow"); seen.Add(carry.Selected); }
        Assert.Equal(new[] { flowers[2], flowers[1], flowers[0], flowers[2] }, seen);
        T6World.Press("<Keyboard>/upArrow");
        Assert.Same(flowers[0], carry.Selected);
        // Up counts as direction -1.
        Assert.Equal(-1, carry.LastCycleDirection);
        T6World.Press("<Keyboard>/q");
        Assert.True(flowers[0].IsLoose);
        Assert.Equal(new[] { flowers[2], flowers[1] }, carry.CarriedItems);
        // Dropping the selected flower moves the selection to the newest one left.
        Assert.Same(flowers[2], carry.Selected);
        // Save ids run oldest first, the reverse of CarriedItems.
        Assert.Equal(new List<string> { "f1", "f2" }, carry.GetCarriedSaveIds());
    }

    [Theory]
    [InlineData(0, false, true)]
    [InlineData(0, true, false)]
    [InlineData(1, true, true)]
    [InlineData(2, false, false)]
    public void WrongBasketAlerts_FollowTheOptionAndTheSlot(int option, bool learned, bool full)
    {
        GameOptions.WrongBasketAlerts = option;
        T6World.Slot();
        if (learned) WrongBasketAlerts.MarkWrongFlowerRemoved();
        Assert.Equal(learned, WrongBasketAlerts.Learned);
        // Per the cases: option 0 alerts fully until the lesson is learned, option 1 alerts even
        // when learned, and option 2 never does.
        Assert.Equal(full, WrongBasketAlerts.Full);

        // The basket's warn glow on the wrong flower follows the same switch.
        var basket = T6World.Basket("Roses", FlowerType.Rose, 2);
        T6World.Fill(basket, FlowerType.Rose, FlowerType.Tulip);
        Engine.Run(0.2f);
        var wrong = basket.WrongFlowers[0].gameObject;
        // The wrong flower is put on the Highlight layer exactly when alerts are full.
        Assert.Equal(full, wrong.layer == LayerMask.NameToLayer("Highlight"));

        WrongBasketAlerts.Forget();
        Assert.False(WrongBasketAlerts.Learned);
        SaveManager.currentSlot = null;
        // With no save slot, marking is not recorded.
        WrongBasketAlerts.MarkWrongFlowerRemoved();
        Assert.False(WrongBasketAlerts.Learned);
    }
}
