/*
 * Checks world-side helpers partly in full scenes and partly on objects the test builds itself:
 * subtitle timing, highlight holders per style, flowers waking, being kicked and being put back,
 * and debug tools. Runs steps the engine until a condition holds or the time is up, and the scene
 * facts use it to wait for states that arrive after an unknown number of frames. Glow reads a
 * renderer's highlight colour, while Part and Flower build bare bodies with the layer, collider
 * and position the helpers look for.
 */
using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.StandIn;
using Xunit;

public class WorldHelpersTests : GameTest
{
    /// <summary>
    /// Only active transforms are searched; with no match Array.Find returns null and reading
    /// .gameObject throws, failing the test there.
    /// </summary>
    static GameObject Named(string name) =>
        Array.Find(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == name).gameObject;

    /// <summary>
    /// Counts 60 steps per second asked and checks before each step and once more at the end;
    /// Runs(2f, ...) makes up to 121 checks across 120 steps.
    /// </summary>
    static bool Runs(float seconds, Func<bool> until)
    {
        for (int f = 0; f < seconds * 60; f++)
        {
            if (until()) return true;
            Engine.Step();
        }
        return until();
    }

    [Fact]
    public void J25_Subtitles_TheIntroLinesThenTheGuidanceLineFades()
    {
        // A new game must show the intro line within 12 s and the map hint within 25 s after that;
        // the hint is still up 3 s on and gone 1.5 s later.
        Start("FrontEnd", 3f);
        Assert.Equal("", Do("click New Game"));
        Assert.True(Runs(12f, () => Screen.Contains("Surprise! I came in early")));
        Assert.True(Runs(25f, () => Screen.Contains("There was a map somewhere")));
        Engine.Run(3f);
        Assert.Contains("There was a map somewhere", Screen);
        Engine.Run(1.5f);
        Assert.False(Subtitles.IsShowing);
    }

    [Fact]
    public void J26_Highlights_WhatTheCrosshairIsOnGlows_WrongFlowersWarn()
    {
        Start("FlowerShop", 3f);
        int highlight = LayerMask.NameToLayer("Highlight");
        // Aiming at a flower moves it to the highlight layer; aiming away puts it back on the
        // Flowers layer.
        var rose = Named("Rose_1");
        Do("goto Rose_1");
        Assert.Equal(highlight, rose.layer);
        Do("goto Note_Dad");
        Assert.Equal(LayerMask.NameToLayer("Flowers"), rose.layer);
        // Carrying the rose to the tulip basket highlights the basket, and once placed the rose
        // stays lit in the warn colour.
        Do("goto Rose_1");
        Press("<Keyboard>/e");
        Do("goto Basket_Tulip");
        var basket = Named("Basket_Tulip");
        Assert.Equal(highlight, basket.layer);
        Press("<Keyboard>/e");
        Engine.Run(1f);
        Assert.Equal(highlight, rose.layer);
        Assert.Equal(Object.FindFirstObjectByType<InteractionHighlight>().warnColor, Glow(rose.GetComponent<Renderer>()));
    }

    [Fact]
    public void J27_FlowerHelpers_WakeKickResettleAndReset()
    {
        Start("FlowerShop", 3f);
        var roses = new[] { "Rose_1", "Rose_2", "Rose_3" };
        // Starting positions let the test tell whether walking moved any rose.
        Vector3[] before = Array.ConvertAll(roses, r => Named(r).transform.position);
        Assert.All(roses, r => Assert.True(Named(r).GetComponent<CarryableItem>().IsDormant));
        // Walking into Rose_2 for 1.2 s must wake at least one rose and move at least one; within
        // 5 s all must be dormant again.
        Do("goto Rose_2");
        Do("hold <Keyboard>/w");
        Engine.Run(1.2f);
        Do("release <Keyboard>/w");
        Engine.Run(0.2f);
        Assert.Contains(roses, r => !Named(r).GetComponent<CarryableItem>().IsDormant);
        Assert.Contains(Array.ConvertAll(roses, r => Named(r).transform.position), p => Array.IndexOf(before, p) < 0);
        Assert.True(Runs(5f, () => Array.TrueForAll(roses, r => Named(r).GetComponent<CarryableItem>().IsDormant)));

        Do("goto Tulip_1");
        Press("<Keyboard>/e");
        var tulip = Named("Tulip_1");
        Assert.False(tulip.GetComponent<CarryableItem>().IsLoose);
        // A flower dropped at the reset volume must end within 0.26 units of the reset target
        // horizontally inside 2 s.
        Do("goto FlowerResetVolume");
        Press("<Keyboard>/q");
        Vector3 back = Named("FlowerResetTarget").transform.position;
        Assert.True(Runs(2f, () => Vector3.Distance(Flat(tulip.transform.position), Flat(back)) < 0.26f));
    }

    [Fact]
    public void J28_DebugTools_PainterPerfHudPanShotAndMilestones()
    {
        Start("FlowerShop", 3f);
        // The count of 6 flowers rises to 16 after the painter's stroke, falls to 11 after
        // Backspace and reaches 13 after the right and left clicks.
        Assert.Contains("flowers: 6", Screen);
        Do("goto FlowerTable");
        Press("<Keyboard>/f8");
        Do("hold <Mouse>/leftButton");
        Engine.Run(0.4f);
        Do("release <Mouse>/leftButton");
        Engine.Run(0.6f);
        Assert.Contains("flowers: 16", Screen);
        Press("<Keyboard>/backspace");
        Engine.Run(0.6f);
        Assert.Contains("flowers: 11", Screen);
        Press("<Mouse>/rightButton");
        Press("<Mouse>/leftButton");   // stamps the held one and takes up the next
        Engine.Run(0.6f);
        Assert.Contains("flowers: 13", Screen);

        // The pan starts at point A and after Space and 8.1 s reports and stands at point B.
        var pan = Object.FindFirstObjectByType<PanShot>();
        Assert.Equal(pan.pointA.position, pan.transform.position);
        Press("<Keyboard>/space");
        Engine.Run(8.1f);
        Assert.Contains("PanShot: reached B.", Log);
        Assert.Equal(pan.pointB.position, pan.transform.position);

        // Unlocking the same id twice logs it once, and the id is written to the milestones file.
        Achievements.Unlock("debug_check");
        Achievements.Unlock("debug_check");
        Assert.Single(Log.FindAll(l => l == "Achievement unlocked: debug_check"));
        Assert.Contains("debug_check", File.ReadAllText(Path.Combine(DataFolder, "milestones", "milestones.json")));

        // The painted file goes beside the data folder, so here into the test's own folder.
        string data = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
        // The old value is put back in finally, so later tests see the original path even if quit
        // throws.
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(DataFolder, "Data"));
        try { Do("quit"); }
        finally { Environment.SetEnvironmentVariable("GAME_DATA_PATH", data); }
        // The painted file written on quit must name the scene and hold 6 entries.
        var painted = JsonUtility.FromJson<PaintedFlowerFile>(File.ReadAllText(Path.Combine(DataFolder, "PaintedFlowers.json")));
        Assert.Equal("FlowerShop", painted.sceneName);
        Assert.Equal(6, painted.entries.Count);
    }
    [Fact]
    public void Subtitles_ShowForTheirTimeThenFade_AndNotWhenOff()
    {
        // Surrounding spaces and the line break are collapsed, so "  Mind \n the   step " shows as
        // "Mind the step".
        Subtitles.Show("  Mind \n the   step ", 1f);
        Engine.Step();
        Assert.Contains("Mind the step", Screen);
        // A one-second line is still shown at 0.9 s, still fading at 1.05 s, and gone by 1.35 s.
        Engine.Run(0.9f);
        Assert.Contains("Mind the step", Screen);
        Engine.Run(0.15f);
        Assert.True(Subtitles.IsShowing);   // fading
        Engine.Run(0.3f);
        Assert.False(Subtitles.IsShowing);
        Assert.DoesNotContain("Mind the step", Screen);

        // Hide ends a five-second line within 0.35 s.
        Subtitles.Show("Second line", 5f);
        Subtitles.Hide();
        Engine.Run(0.35f);
        Assert.False(Subtitles.IsShowing);

        // A voice line whose clip is missing is captioned for three seconds and a bit.
        Subtitles.PlayLine("Audio/NoSuchLine", "UI", "subtitle.checkMap");
        // Still shown at 3.5 s and gone by 4.0 s.
        Engine.Run(3.5f);
        Assert.True(Subtitles.IsShowing);
        Engine.Run(0.5f);
        Assert.False(Subtitles.IsShowing);

        // With subtitles off, Show puts nothing on screen.
        GameOptions.Subtitles = false;
        Subtitles.Show("Hidden words", 2f);
        Engine.Step();
        Assert.False(Subtitles.IsShowing);
        Assert.DoesNotContain("Hidden words", Screen);
    }

    /// <summary>
    /// Reads the highlight colour from the renderer's property block; the tests expect the default
    /// colour once no holder is left.
    /// </summary>
    static Color Glow(Renderer renderer)
    {
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        return block.GetColor(Shader.PropertyToID("_HighlightColor"));
    }

    static MeshRenderer Part(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        // A fixed starting layer lets the tests see when the highlight moves a part and when it
        // puts it back.
        go.layer = 4;
        return go.AddComponent<MeshRenderer>();
    }

    [Fact]
    public void InteractionHighlight_CountsHoldersPerStyle()
    {
        // The Interact colour is set to white so it can be told apart from the warn colour.
        var glow = new GameObject("Highlighter").AddComponent<InteractionHighlight>();
        glow.highlightMaterial.SetColor("_HighlightColor", Color.white);
        int highlight = LayerMask.NameToLayer("Highlight");
        var basket = new GameObject("Basket");
        MeshRenderer body = Part("Body", basket.transform);
        MeshRenderer label = Part("Label", basket.transform);
        label.gameObject.AddComponent<HighlightExclude>();
        var flower = new GameObject("Flower");
        flower.transform.SetParent(basket.transform);
        flower.AddComponent<CarryableItem>();
        MeshRenderer petals = Part("Petals", flower.transform);

        // Two Interact holders and one Warn holder: the body is lit, the excluded label and the
        // petals under the carryable child keep their layer, and Interact's white wins over warn.
        InteractionHighlight.Show(basket);
        InteractionHighlight.Show(basket);
        InteractionHighlight.Show(basket, InteractionHighlight.Style.Warn);
        Assert.Equal(highlight, body.gameObject.layer);
        Assert.Equal(4, label.gameObject.layer);
        Assert.Equal(4, petals.gameObject.layer);
        Assert.Equal(Color.white, Glow(body));   // both held: Interact wins

        // One Interact holder remains after the first hide, so the body stays white; after the
        // second only Warn is left and its colour shows.
        InteractionHighlight.Hide(basket);
        Assert.Equal(Color.white, Glow(body));
        InteractionHighlight.Hide(basket);
        Assert.Equal(glow.warnColor, Glow(body));
        Assert.Equal(highlight, body.gameObject.layer);
        // A third Interact hide with no Interact holder left leaves the layer as it was.
        InteractionHighlight.Hide(basket);   // no Interact holder left: nothing changes
        Assert.Equal(highlight, body.gameObject.layer);
        // Dropping the last Warn holder returns the body to layer 4 and clears the colour.
        InteractionHighlight.Hide(basket, InteractionHighlight.Style.Warn);
        Assert.Equal(4, body.gameObject.layer);
        Assert.Equal(default(Color), Glow(body));

        // A carryable root glows itself.
        InteractionHighlight.Show(flower, InteractionHighlight.Style.Warn);
        // The petals now light because the carryable itself was shown rather than its parent.
        Assert.Equal(highlight, petals.gameObject.layer);
        Assert.Equal(glow.warnColor, Glow(petals));
        InteractionHighlight.Hide(flower, InteractionHighlight.Style.Warn);
        Assert.Equal(4, petals.gameObject.layer);
    }

    /// <summary>
    /// A thin capsule 0.4 tall with its centre 0.2 up, so its base sits at the given position.
    /// </summary>
    static CarryableItem Flower(string name, Vector3 at)
    {
        var go = new GameObject(name);
        go.layer = LayerMask.NameToLayer("Flowers");
        go.transform.position = at;
        var capsule = go.AddComponent<CapsuleCollider>();
        capsule.radius = 0.05f;
        capsule.height = 0.4f;
        capsule.center = new Vector3(0f, 0.2f, 0f);
        return go.AddComponent<CarryableItem>();
    }

    /// <summary>
    /// Drops the height so distances are compared on the floor plane only.
    /// </summary>
    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

    [Fact]
    public void FlowerWaker_WakesNearbyAndKicksOnlyWhenWalkingThrough()
    {
        var player = new GameObject("Player");
        player.layer = LayerMask.NameToLayer("Player");
        player.transform.position = new Vector3(0f, 0f, 0f);
        var controller = player.AddComponent<CharacterController>();
        controller.center = new Vector3(0f, 1f, 0f);
        var waker = player.AddComponent<FlowerWaker>();
        // A flower 0.3 units away is woken without being pushed while the player stands still, and
        // one 3 units away stays dormant.
        CarryableItem near = Flower("Near", new Vector3(0.3f, 0f, 0f));
        CarryableItem far = Flower("Far", new Vector3(3f, 0f, 0f));
        Engine.Run(0.1f);
        Assert.False(near.IsDormant);   // woken, standing still: not kicked
        Assert.True(far.IsDormant);
        Assert.Equal(Vector3.zero, near.GetComponent<Rigidbody>().linearVelocity);

        // Ahead sits 0.2 units to the side of the walking line, Aside 0.9; walking +z at 2 units
        // per second for up to 30 frames until Ahead gains velocity.
        CarryableItem ahead = Flower("Ahead", new Vector3(0.2f, 0f, 1.2f));
        CarryableItem aside = Flower("Aside", new Vector3(0.9f, 0f, 1.2f));
        Engine.Step();
        Vector3 kicked = Vector3.zero;
        for (int f = 0; f < 30 && kicked == Vector3.zero; f++)
        {
            controller.Move(new Vector3(0f, 0f, 2f) * Time.deltaTime);
            Engine.Step();
            kicked = ahead.GetComponent<Rigidbody>().linearVelocity;
        }
        // Ahead must be kicked at 2.3 to 2.6 horizontally, forward and out toward its own +x side.
        Assert.InRange(Flat(kicked).magnitude, 2.3f, 2.6f);
        Assert.True(kicked.z > 0f && kicked.x > 0f);   // out from under and forward
        // Aside is woken but not pushed.
        Assert.False(aside.IsDormant);
        Assert.Equal(0f, Flat(aside.GetComponent<Rigidbody>().linearVelocity).magnitude);
        // Thirty more frames must carry the player past z 1.5, through the flowers.
        for (int f = 0; f < 30; f++)
        {
            controller.Move(new Vector3(0f, 0f, 2f) * Time.deltaTime);
            Engine.Step();
        }
        Assert.True(player.transform.position.z > 1.5f);   // walked through the flowers

        // In climb mode the flowers block the player, who stays short of a flower 0.6 ahead that
        // is never woken.
        waker.mode = FlowerWalkMode.ClimbFlowers;
        Engine.Step();
        Vector3 start = player.transform.position;
        CarryableItem trodden = Flower("Trodden", start + new Vector3(0f, 0f, 0.6f));
        for (int f = 0; f < 30; f++)
        {
            controller.Move(new Vector3(0f, 0f, 2f) * Time.deltaTime);
            Engine.Step();
        }
        Assert.True(player.transform.position.z < start.z + 0.6f);   // the flowers are solid now
        Assert.True(trodden.IsDormant);
        // After 2.5 s without waking, every flower rests and is dormant again.
        Engine.Run(2.5f);   // nobody wakes them now: they rest and sleep again
        Assert.True(ahead.IsDormant && aside.IsDormant && near.IsDormant);
        Assert.True(trodden.IsDormant);
    }

    [Fact]
    public void FlowerResetVolume_PutsBackLooseFlowersOnly()
    {
        var pond = new GameObject("Pond");
        pond.transform.position = new Vector3(5f, 0.5f, 0f);
        var box = pond.AddComponent<BoxCollider>();
        // The pond box spans x 4 to 6, y 0 to 1 and z -1 to 1 around its centre.
        box.size = new Vector3(2f, 1f, 2f);
        var target = new GameObject("Bank").transform;
        target.position = new Vector3(0f, 0f, 0f);
        var hand = new GameObject("Hand");
        hand.transform.position = new Vector3(5.5f, 0.2f, 0f);
        hand.AddComponent<PlayerCarry>();
        // The held flower's hand sits inside the pond, but a carried flower must stay where the
        // hand is.
        CarryableItem held = Flower("Held", Vector3.zero);
        held.OnPickedUp(hand.transform);
        // Lying is inside the pond, so one step puts it back within 0.26 of the bank horizontally,
        // awake.
        CarryableItem lying = Flower("Lying", new Vector3(4.6f, 0.2f, 0.3f));
        var reset = pond.AddComponent<FlowerResetVolume>();
        reset.target = target;
        Engine.Step();
        Assert.InRange(Vector3.Distance(Flat(lying.transform.position), Vector3.zero), 0f, 0.26f);
        Assert.False(lying.IsDormant);
        Assert.True(Vector3.Distance(new Vector3(5.5f, 0.2f, 0f), held.transform.position) < 1e-4f);

        // Tossed starts outside the pond and is dropped with (4, 0, 0), so it travels into the
        // box.
        CarryableItem tossed = Flower("Tossed", new Vector3(3f, 1f, 0f));
        Engine.Step();
        tossed.OnDropped(new Vector3(4f, 0f, 0f));
        Vector3 before = tossed.transform.position;
        // Steps until Tossed has moved back at least 0.01 in x, at most 60 frames, which is when
        // the reset has taken it to the bank.
        for (int f = 0; f < 60 && tossed.transform.position.x >= before.x - 0.01f; f++) Engine.Step();
        Assert.InRange(Vector3.Distance(Flat(tossed.transform.position), Vector3.zero), 0f, 0.26f);
        Assert.True(tossed.transform.position.y < 0.2f);
        // After 3 s it has settled by the bank and gone dormant, while the held flower is still in
        // the hand.
        Engine.Run(3f);   // lands by the bank and settles
        Assert.True(tossed.IsDormant);
        Assert.True(Vector3.Distance(new Vector3(5.5f, 0.2f, 0f), held.transform.position) < 1e-4f);
    }
}
