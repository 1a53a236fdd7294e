using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using Xunit;

public class AudioTests : GameTest
{
    /// <summary>
    /// Mono, 1000 samples per second, not streamed, so the sample count is seconds times 1000. For
    /// example, 0.5 s gives 500 samples, which is half a second at 1000 Hz; the cast truncates any
    /// fraction.
    /// </summary>
    static AudioClip Silent(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

    static UnwiseAudioClip Asset(string name, float seconds, bool loop = false)
    {
        var asset = ScriptableObject.CreateInstance<UnwiseAudioClip>();
        asset.name = name;
        // A length of zero or less leaves the asset with no clip, which the "mute" case uses to
        // provoke the null-data log.
        asset.clip = seconds > 0 ? Silent(name, seconds) : null;
        asset.loop = loop;
        return asset;
    }

    // An audio manager with its mixer, as a scene holds it, started.
    static UnwiseAudioManager Manager()
    {
        // These volume tables are static, so they are cleared before each new manager starts
        // rather than carried over from an earlier test.
        UnwiseAudioManager.mixerGroupsStartingVolume = null;
        UnwiseAudioManager.mixerGroupsTargetVolume = null;
        var go = new GameObject("AudioManager");
        // Kept inactive while components are added, so that Awake and OnEnable, which Unity defers
        // on an inactive object, find mainMixer and musicManager already set.
        go.SetActive(false);
        var manager = go.AddComponent<UnwiseAudioManager>();
        manager.mainMixer = new AudioMixer(UnwiseAudioManager.mixerNames);
        manager.musicManager = go.AddComponent<UnwiseMusicManager>();
        go.SetActive(true);
        // A few frames let Start run before the test uses the manager.
        Engine.Run(0.05f);
        return manager;
    }

    [Fact]
    public void J24_Audio_AmbienceMusicPlaylistAndVolumesInTheShop()
    {
        Start("FlowerShop", 3f);
        var manager = UnwiseAudioManager.instance;
        AudioSource bed = manager.GetComponent<UnwiseAudioSource>().managedAudioSources["ShopAmbience_Bed"];
        Assert.True(bed.isPlaying && bed.loop);
        Assert.Equal("Ambience", bed.outputAudioMixerGroup.name);
        // The shop theme's header must not play until the player reaches the trigger.
        Assert.Null(Playing(manager.gameObject, "ShopTheme_Header"));

        var radio = Object.FindFirstObjectByType<ShopMusicPlayer>();
        Assert.StartsWith("ShopTrack_", radio.CurrentTrackName);
        Assert.Contains(radio.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.time > 0f);

        Do("goto TagBundle");   // into the music trigger by the table
        Engine.Run(1f);
        AudioSource header = Playing(manager.gameObject, "ShopTheme_Header");
        Assert.True(header.time > 0.5f);
        // The loop is already set up but waits at time 0 while the header plays.
        Assert.Equal(0f, Playing(manager.gameObject, "ShopTheme_Loop").time);

        bool oneOff = false;
        // At up to 60 frames a second this waits at most 21 s for the creak one-off. The loop
        // stops as soon as one is seen playing on an object named AmbienceOneOff.
        for (int f = 0; f < 21 * 60 && !oneOff; f++)
        {
            Engine.Step();
            foreach (var u in Object.FindObjectsByType<UnwiseAudioSource>(FindObjectsSortMode.None))
                oneOff |= u.name == "AmbienceOneOff" && u.managedAudioSources["ShopAmbience_Creak"].isPlaying;
        }
        Assert.True(oneOff);
        Assert.True(Playing(manager.gameObject, "ShopTheme_Loop").time > 0f);

        GameOptions.MusicVolume = 0.25f;
        GameOptions.MasterVolume = 0f;
        // 20·log10(0.25) ≈ -12.04 dB, inside the asserted band.
        Assert.InRange(Bus("Music"), -12.1f, -11.9f);
        // A zero level cannot be expressed in dB, so it lands on the -80 floor.
        Assert.Equal(-80f, Bus("Master"));
    }

    [Fact]
    public void AudioSource_PlaysStopsFadesAndCleansUp()
    {
        var host = new GameObject("Speaker");
        var hum = Asset("hum", 2f, true);
        // From the asserts, the second argument is a delay and the third a fade time, both in
        // seconds.
        hum.Play(host, 0, 0);
        var unwise = host.GetComponent<UnwiseAudioSource>();
        AudioSource humSource = unwise.managedAudioSources["hum"];
        Assert.True(humSource.isPlaying);
        Assert.Equal(1f, humSource.volume);
        // The managed source lives on its own child of the host, keyed by the asset's name.
        Assert.Same(host.transform, humSource.transform.parent);

        // No delay and a one-second fade: half-way through, the volume is about 0.5. Once the fade
        // is over the source stops and its clip is cleared.
        unwise.Stop("hum", 0, 1f);
        Engine.Run(0.5f);
        Assert.InRange(humSource.volume, 0.4f, 0.6f);
        Engine.Run(0.6f);
        Assert.False(humSource.isPlaying);
        Assert.Null(humSource.clip);

        // A one-second fade-in starts near silence and reaches full volume after a second.
        hum.Play(host, 0, 1f);
        Assert.InRange(humSource.volume, 0f, 0.02f);
        Engine.Run(0.5f);
        Assert.InRange(humSource.volume, 0.4f, 0.6f);
        Engine.Run(0.6f);
        Assert.Equal(1f, humSource.volume);
        // A 0.5 s delay with no fade: still playing at 0.4 s, stopped by 0.6 s.
        unwise.Stop("hum", 0.5f, 0);
        Engine.Run(0.4f);
        Assert.True(humSource.isPlaying);
        Engine.Run(0.2f);
        Assert.False(humSource.isPlaying);
        hum.Play(host, 0, 0);
        unwise.Stop("hum", 0.5f, 1f);   // the fade begins once the delay is over
        Engine.Run(0.4f);
        // At 1.0 s the source is 0.5 s into its one-second fade, hence a volume near 0.5.
        Assert.Equal(1f, humSource.volume);
        Engine.Run(0.6f);
        Assert.True(humSource.isPlaying);
        Assert.InRange(humSource.volume, 0.4f, 0.6f);
        Engine.Run(0.6f);
        Assert.False(humSource.isPlaying);

        var ding = Asset("ding", 0.5f);
        // With a one-second delay, nothing plays until that delay has passed.
        ding.Play(host, 1f, 0);
        AudioSource dingSource = unwise.managedAudioSources["ding"];
        Assert.False(dingSource.isPlaying);
        Engine.Run(1.1f);
        Assert.True(dingSource.isPlaying);

        // A clip-less asset only logs and adds no managed source.
        Asset("mute", 0f).Play(host, 0, 0);
        Assert.Contains(Log, l => l.Contains("null data"));
        Assert.False(unwise.managedAudioSources.ContainsKey("mute"));

        // A finished one-shot goes 15 s after its play; a looping source stays.
        Engine.Run(10f);
        unwise.CleanUp();
        Assert.True(unwise.managedAudioSources.ContainsKey("ding"));
        Engine.Run(6f);
        unwise.CleanUp();
        // Unity's Destroy takes effect at the end of the frame, so a step must pass before the
        // destroyed source compares equal to null.
        Engine.Step();
        Assert.False(unwise.managedAudioSources.ContainsKey("ding"));
        Assert.True(dingSource == null);
        Assert.True(unwise.managedAudioSources.ContainsKey("hum"));

        // After StopAll, cleanup also takes the looping source and the UnwiseAudioSource component
        // itself, while the host object stays.
        unwise.StopAll();
        unwise.CleanUp();
        Engine.Step();
        Assert.True(humSource == null);
        Assert.True(unwise == null);
        Assert.NotNull(host.GetComponent<Transform>());
    }

    [Fact]
    public void Buses_FadeOnUnscaledTimeAndResetToThePlayersLevel()
    {
        Manager();
        GameOptions.MusicVolume = 0.5f;
        // 20·log10(0.5) ≈ -6.02 dB.
        Assert.InRange(Bus("Music"), -6.1f, -5.9f);

        Time.timeScale = 0f;   // fades run while the game is paused
        // From -6.02 to -40 over 2 s. Half-way the test expects about -23, so the fade runs in dB
        // at unscaled time.
        UnwiseAudioManager.SetBusVolume("Music", -40f, 0, 2f);
        Engine.Run(1f);
        Assert.InRange(Bus("Music"), -24f, -22f);
        Engine.Run(1.1f);
        Assert.Equal(-40f, Bus("Music"));

        // A reset goes back to the level the player chose (-6.02 here), not to 0.
        UnwiseAudioManager.ResetBusVolume("Music", 0, 1f);
        Engine.Run(1.1f);
        Assert.InRange(Bus("Music"), -6.1f, -5.9f);

        // With a 0.5 s delay and no fade, the bus stays at 0 until the delay ends and then jumps
        // to -20.
        UnwiseAudioManager.SetBusVolume("SFX", -20f, 0.5f, 0);
        Engine.Run(0.4f);
        Assert.Equal(0f, Bus("SFX"));
        Engine.Run(0.2f);
        Assert.Equal(-20f, Bus("SFX"));

        // Fading out all buses silences the game and music buses but leaves Master at 0.
        UnwiseAudioManager.FadeOutAllBuses(1f);
        Engine.Run(1.1f);
        Assert.Equal(-80f, Bus("InGame"));
        Assert.Equal(-80f, Bus("Music"));
        Assert.Equal(0f, Bus("Master"));

        UnwiseAudioManager.ResetAllBuses(0.5f);
        Engine.Run(0.6f);
        Assert.Equal(0f, Bus("InGame"));
        Assert.InRange(Bus("Music"), -6.1f, -5.9f);
    }

    [Fact]
    public void AudioEvent_RunsItsEntriesAndRefusesNoTarget()
    {
        Manager();
        var host = new GameObject("Door");
        var creak = Asset("creak", 3f, true);
        var ev = ScriptableObject.CreateInstance<AudioEvent>();
        ev.entries = new List<AudioEventEntry>
        {
            new AudioEventEntry { type = AudioEventEntry.PlayableType.Play, target = creak },
            new AudioEventEntry { type = AudioEventEntry.PlayableType.SetBusVolume, usableString = "SFX", usableFloat = -12f }
        };
        // With no target the event only logs "null gameobject" and leaves the host untouched.
        ev.Execute(null);
        Assert.Contains(Log, l => l.Contains("null gameobject"));
        Assert.Null(host.GetComponent<UnwiseAudioSource>());

        // Posting runs the entries in order: the creak plays on the host and the SFX bus goes to
        // -12.
        UnwiseAudioManager.PostEvent(ev, host);
        Assert.True(host.GetComponent<UnwiseAudioSource>().managedAudioSources["creak"].isPlaying);
        Assert.Equal(-12f, Bus("SFX"));

        var stop = ScriptableObject.CreateInstance<AudioEvent>();
        stop.entries = new List<AudioEventEntry>
        {
            new AudioEventEntry { type = AudioEventEntry.PlayableType.Stop, target = creak },
            new AudioEventEntry { type = AudioEventEntry.PlayableType.ResetBusVolume, usableString = "SFX" }
        };
        // Executing directly with a target does the same as posting: the creak stops and SFX
        // returns to 0.
        stop.Execute(host);
        Assert.False(host.GetComponent<UnwiseAudioSource>().managedAudioSources["creak"].isPlaying);
        Assert.Equal(0f, Bus("SFX"));
    }

    [Fact]
    public void RandomContainer_NeverRepeatsWithThreeOrMore()
    {
        var host = new GameObject("Steps");
        var source = host.AddComponent<UnwiseAudioSource>();
        // Three and four entries must never repeat back to back. With two, a repeat within 60
        // plays is required.
        foreach (int count in new[] { 3, 4, 2 })
        {
            var container = ScriptableObject.CreateInstance<UnwiseRandomContainer>();
            container.name = "steps" + count;
            container.entries = new List<UnwisePlayableAsset>();
            for (int i = 0; i < count; i++) container.entries.Add(Asset("step" + i, 0.2f));
            var seen = new HashSet<string>();
            container.pitchModRange = 0.3f;
            bool repeated = false, pitched = false;
            string last = null;
            for (int i = 0; i < 60; i++)
            {
                container.Play(host, 0, 0);
                // The managed source is keyed by the container's name, not by the entry that
                // played.
                string clip = source.managedAudioSources[container.name].clip.name;
                pitched |= source.managedAudioSources[container.name].pitch != 1f;
                repeated |= clip == last;
                seen.Add(clip);
                last = clip;
            }
            Assert.Equal(count, seen.Count);
            Assert.Equal(count == 2, repeated);
            Assert.True(pitched);   // the container's own pitch range
        }
    }

    [Fact]
    public void SwitchContainer_PlaysTheEntryForTheTargetsState()
    {
        var container = ScriptableObject.CreateInstance<UnwiseSwitchContainer>();
        container.name = "floor";
        container.stateType = "surface";
        container.entries = new List<UnwiseSwitchEntry>
        {
            new UnwiseSwitchEntry { stateName = "wood", asset = Asset("wood", 1f) },
            new UnwiseSwitchEntry { stateName = "tile", asset = Asset("tile", 1f) }
        };
        var host = new GameObject("Feet");
        container.Play(host, 0, 0);   // no state yet: the first entry
        var source = host.GetComponent<UnwiseAudioSource>();
        Assert.Equal("wood", source.managedAudioSources["floor"].clip.name);
        UnwiseAudioManager.SetState("surface", "tile", host);
        container.Play(host, 0, 0);
        Assert.Equal("tile", source.managedAudioSources["floor"].clip.name);
        // A state with no entry falls back to the first entry.
        UnwiseAudioManager.SetState("surface", "grass", host);
        container.Play(host, 0, 0);
        Assert.Equal("wood", source.managedAudioSources["floor"].clip.name);
        Engine.Run(0.5f);
        container.allowOverlap = true;   // a second play joins the first instead of restarting it
        container.Play(host, 0, 0);
        // The source is still about 0.5 s in, so the overlapping play neither restarted nor
        // replaced it.
        Assert.InRange(source.managedAudioSources["floor"].time, 0.45f, 0.55f);
    }

    static UnwiseMusicAsset Music(string name, float header, float loop)
    {
        var asset = ScriptableObject.CreateInstance<UnwiseMusicAsset>();
        asset.name = name;
        // A header length of zero means no header clip, so the loop starts at once.
        asset.header = header > 0 ? Silent(name + "Header", header) : null;
        asset.mainLoop = Silent(name + "Loop", loop);
        asset.volume = 0.8f;
        return asset;
    }

    static AudioSource Playing(GameObject go, string clip)
    {
        // Only the object's own sources are searched, not its children; null when no clip has that
        // name.
        foreach (var s in go.GetComponents<AudioSource>()) if (s.clip != null && s.clip.name == clip) return s;
        return null;
    }

    [Fact]
    public void Music_HeaderThenLoop_AndFadesOut()
    {
        var manager = Manager();
        var music = manager.musicManager;
        var shop = Music("shop", 2f, 3f);
        music.PlayMusic(shop);
        music.PlayMusic(shop);   // already playing: nothing new
        // One source for the header and one for the loop; the repeated call added none.
        Assert.Equal(2, manager.gameObject.GetComponents<AudioSource>().Length);
        AudioSource header = Playing(manager.gameObject, "shopHeader"), loop = Playing(manager.gameObject, "shopLoop");
        Assert.Equal("Music", loop.outputAudioMixerGroup.name);
        Engine.Run(1f);
        Assert.InRange(header.time, 0.8f, 1f);
        Assert.Equal(0f, loop.time);
        Engine.Run(1.5f);
        Assert.False(header.isPlaying);
        // At 2.5 s the 2 s header has ended and the loop is about 0.5 s in, so the loop took over
        // where the header stopped.
        Assert.InRange(loop.time, 0.3f, 0.6f);
        Engine.Run(3f);
        Assert.True(loop.isPlaying);   // loops

        var street = Music("street", 0f, 4f);
        music.PlayMusic(street);
        AudioSource streetLoop = Playing(manager.gameObject, "streetLoop");
        Engine.Run(0.5f);
        // The old loop crossfades from its asset volume of 0.8 and is near 0.4 after 0.5 s. The
        // headerless new track is already 0.3–0.5 s in, so it started without waiting.
        Assert.InRange(loop.volume, 0.3f, 0.5f);
        Assert.InRange(streetLoop.time, 0.3f, 0.5f);
        Engine.Run(0.6f);
        Assert.True(loop == null);

        music.FadeOutMusic();
        Engine.Run(1.5f);
        // Half-way through a fade-out of about 3 s, 0.8 has fallen to about 0.4.
        Assert.InRange(streetLoop.volume, 0.35f, 0.45f);
        Engine.Run(1.6f);
        Assert.True(streetLoop == null);
        // Once faded, the music manager's sources are removed from its object.
        Assert.Empty(manager.gameObject.GetComponents<AudioSource>());
    }

    static ShopMusicPlayer Playlist(bool shuffle, params AudioClip[] tracks)
    {
        var go = new GameObject("Radio");
        // Kept inactive until the playlist fields are set, so the player starts with them.
        go.SetActive(false);
        go.AddComponent<AudioSource>();
        var player = go.AddComponent<ShopMusicPlayer>();
        player.tracks = new List<AudioClip>(tracks);
        player.shuffle = shuffle;
        player.gapSeconds = 0.5f;
        player.firstTrackDelay = 0.5f;
        player.queueAheadSeconds = 0.3f;
        go.SetActive(true);
        return player;
    }

    // The names of the tracks heard, one per change, over the given time.
    static List<string> Heard(ShopMusicPlayer player, float seconds)
    {
        var heard = new List<string>();
        var sources = player.GetComponents<AudioSource>();
        var was = new bool[sources.Length];
        for (int f = 0; f < seconds * 60; f++)
        {
            Engine.Step();
            for (int i = 0; i < sources.Length; i++)
            {
                // A source counts only once it plays and its time has moved past 0, so a source
                // queued ahead at 0 is not heard yet. Each off-to-on change adds one name.
                bool on = sources[i].isPlaying && sources[i].time > 0f;
                if (on && !was[i]) heard.Add(sources[i].clip.name);
                was[i] = on;
            }
        }
        return heard;
    }

    [Fact]
    public void ShopMusicPlayer_PlaysInOrderAndReshufflesWithoutRepeats()
    {
        // The null entry is skipped.
        var inOrder = Playlist(false, Silent("a", 1f), null, Silent("b", 1f), Silent("c", 1f));
        // Starts fall at 0.5, 2.0, 3.5, 5.0 and 6.5 s (0.5 s first delay, then each 1 s track plus
        // a 0.5 s gap). The next, at 8.0 s, falls after 7.8 s, so five tracks are heard.
        Assert.Equal(new[] { "a", "b", "c", "a", "b" }, Heard(inOrder, 7.8f));
        Object.Destroy(inOrder.gameObject);

        var tracks = new[] { Silent("a", 0.5f), Silent("b", 0.5f), Silent("c", 0.5f), Silent("d", 0.5f) };
        // Four 0.5 s tracks with 0.5 s gaps start about once a second, so 44 s should give at
        // least 40.
        List<string> heard = Heard(Playlist(true, tracks), 44f);
        Assert.True(heard.Count >= 40);
        // Each run of four is a full reshuffle, and no track repeats even across a reshuffle
        // boundary.
        for (int round = 0; round + 4 <= heard.Count; round += 4)
            Assert.Equal(4, new HashSet<string>(heard.GetRange(round, 4)).Count);
        for (int i = 1; i < heard.Count; i++) Assert.NotEqual(heard[i - 1], heard[i]);
        Assert.NotEqual(new[] { "a", "b", "c", "d" }, heard.GetRange(0, 4));
    }

    [Fact]
    public void OutsideAmbience_OpensAndClosesFromWhereItIs()
    {
        var go = new GameObject(OutsideAmbience.DefaultObjectName);
        var filter = go.AddComponent<AudioLowPassFilter>();
        filter.cutoffFrequency = 2000f;
        // The filter curve's scale: (2000 − 10) / 21990 ≈ 0.09 for the authored cutoff.
        float authored = Mathf.InverseLerp(10f, 22000f, 2000f);
        var outside = OutsideAmbience.Find();
        Assert.Same(outside, OutsideAmbience.On(filter));

        outside.Open(1f);
        Engine.Run(0.5f);
        Assert.True(filter.enabled);
        float mid = filter.customCutoffCurve.Evaluate(0f);
        // Half-way through opening, the curve value sits well above the authored cutoff on its way
        // to fully open.
        Assert.InRange(mid, authored + 0.2f, 0.9f);
        Engine.Run(0.6f);
        // Fully open, the filter is switched off.
        Assert.False(filter.enabled);

        outside.Close(1f);
        Engine.Step();
        Assert.True(filter.enabled);
        // Closing starts from fully open, not from the authored value.
        Assert.InRange(filter.customCutoffCurve.Evaluate(0f), 0.95f, 1f);
        Engine.Run(0.5f);
        float closing = filter.customCutoffCurve.Evaluate(0f);
        outside.Open(1f);   // a hand-off mid-ease does not jump
        Engine.Step();
        Assert.InRange(filter.customCutoffCurve.Evaluate(0f), closing - 0.01f, closing + 0.02f);
        outside.Close(0.5f);
        Engine.Run(0.6f);
        Assert.True(filter.enabled);
        // When closing finishes, the curve is dropped and the authored 2000 Hz cutoff is back.
        Assert.Null(filter.customCutoffCurve);
        Assert.Equal(2000f, filter.cutoffFrequency);

        outside.OpenInstant();
        // OpenInstant disables the filter at once, with no ease.
        Assert.False(filter.enabled);
    }
}
