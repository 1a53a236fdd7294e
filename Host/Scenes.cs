/*
 * Register makes the shared mixer and gives the engine a builder for each of the three scene
 * names. When the engine loads one, Load empties the per-scene lists, runs the builder and
 * switches on the roots it recorded. Make records every parentless object in placed in creation
 * order, so that order fixes the order in which the roots come on. Children are never recorded and
 * come on with their root. Swatches caches one material set per species for the scene being built,
 * and the helpers below it make the furniture, items, triggers, audio assets and debug tools that
 * FlowerShop places.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;

// The game's three scenes as their scene files would hold them: objects, components and the serialized
// references between them. The game's own classes do the rest. Every root is built switched off and
// switched on once the whole scene is placed, so each Awake sees its fields set, as a scene load does.
public static class Scenes
{
    /// <summary>
    /// Roots recorded by Make since the current Load began, in creation order. Load switches them
    /// on and empties the list, and FlowerShop takes its prefab flowers out of it so they stay off.
    /// </summary>
    static readonly List<GameObject> placed = new List<GameObject>();
    /// <summary>
    /// Swatch arrays per species, filled by Swatches on first use, so the three roses and the Rose
    /// prefab share one array of materials.
    /// </summary>
    static readonly Dictionary<FlowerType, Material[]> swatchSets = new Dictionary<FlowerType, Material[]>();
    // The project's one mixer asset: shared by the scenes, so a fade begun in one carries into the next.
    static AudioMixer mixer;

    public static void Register()
    {
        // The group names come from UnwiseAudioManager.mixerNames, and FlowerShop's
        // FindMatchingGroups("Music")[0] relies on that list giving a Music group.
        mixer = new AudioMixer(UnwiseAudioManager.mixerNames);
        Engine.RegisterScene("Splash", () => Load(Splash));
        Engine.RegisterScene("FrontEnd", () => Load(FrontEnd));
        Engine.RegisterScene("FlowerShop", () => Load(FlowerShop));
    }

    /// <summary>
    /// Clearing first drops anything recorded by an earlier build. The roots are then switched on
    /// in the order Make recorded them, so GameFlow's object comes on before the player and the
    /// player before the HUD. The last clear releases the references.
    /// </summary>
    static void Load(Action build)
    {
        placed.Clear();
        swatchSets.Clear();
        build();
        foreach (GameObject root in placed) root.SetActive(true);
        placed.Clear();
    }

    static void Splash()
    {
        Make("SplashScreen").AddComponent<SplashScreen>();
    }

    static void FrontEnd()
    {
        Audio(Music("MenuTheme"));
        Eye("MenuCamera", new Vector3(0f, 1.6f, 0f));
        Make("FrontEnd").AddComponent<FrontEnd>();
    }

    // A small shop: door at z = 0, the flower table at z = 6, shelf and counter at the back.
    static void FlowerShop()
    {
        Audio(null);
        // GameFlow and FlowerSaveSystem share the first root, so they are switched on before every
        // other shop object.
        GameObject flow = Make("GameFlow");
        flow.AddComponent<GameFlow>();
        flow.AddComponent<FlowerSaveSystem>();
        // The player before the HUD, so the HUD reads this frame's aim.
        Player(new Vector3(0f, 0f, 1.2f));
        Make("HUD").AddComponent<HudController>();

        // Floor, walls with the doorway open, and the furniture.
        Solid("Floor", new Vector3(0f, -0.2f, 5f), new Vector3(10f, 0.2f, 10f));
        // The floor is centred at z 5 and 10 long, so it covers z 0 to 10 with its top at y 0
        // (-0.2 + 0.2). Each 0.2-thick wall sits just outside that square, so the back wall spans
        // z 10.0 to 10.2 and stands 3 high.
        Solid("Wall_Back", new Vector3(0f, 0f, 10.1f), new Vector3(10f, 3f, 0.2f));
        Solid("Wall_Left", new Vector3(-5.1f, 0f, 5f), new Vector3(0.2f, 3f, 10f));
        Solid("Wall_Right", new Vector3(5.1f, 0f, 5f), new Vector3(0.2f, 3f, 10f));
        // The two front pieces are 4.4 wide at x ±2.8, so they cover x -5.0 to -0.6 and 0.6 to
        // 5.0, leaving a doorway 1.2 wide around x 0.
        Solid("Wall_Front_Left", new Vector3(-2.8f, 0f, -0.1f), new Vector3(4.4f, 3f, 0.2f));
        Solid("Wall_Front_Right", new Vector3(2.8f, 0f, -0.1f), new Vector3(4.4f, 3f, 0.2f));
        // The table top is at y 0.8, the counter's at 0.9 and the shelf's at 1.2. The baskets,
        // notes, key, lock box and watch below use those heights to rest on them.
        Solid("FlowerTable", new Vector3(0f, 0f, 6f), new Vector3(3f, 0.8f, 1f));
        Solid("Counter", new Vector3(3.5f, 0f, 8f), new Vector3(2f, 0.9f, 0.8f));
        Solid("Shelf", new Vector3(-3.5f, 0f, 8f), new Vector3(2f, 1.2f, 0.5f));

        Basket("Basket_Rose", FlowerType.Rose, "basket_rose", new Vector3(-0.8f, 0.8f, 6f));
        Basket("Basket_Tulip", FlowerType.Tulip, "basket_tulip", new Vector3(0.8f, 0.8f, 6f));
        for (int i = 0; i < 3; i++)
        {
            // Each flower steps 0.3 across and 0.35 back. For i = 2 the step is (0.6, 0, 0.7),
            // which puts Rose_3 at (-2.4, 0, 3.7) with yaw 80 and Tulip_3 at (2.4, 0, 2.3) with
            // yaw -80.
            Vector3 step = new Vector3(0.3f * i, 0f, 0.35f * i);
            Flower("Rose_" + (i + 1), FlowerType.Rose, new Vector3(-3f, 0f, 3f) + step, 40f * i, "rose_" + (i + 1));
            Flower("Tulip_" + (i + 1), FlowerType.Tulip, new Vector3(3f, 0f, 3f) - step, -40f * i, "tulip_" + (i + 1));
        }

        // Notes left about the shop; the map on the shelf.
        Note("Note_Dad", "dad", NoteAuthor.Dad, new Vector3(-1.3f, 0.8f, 6.2f));
        Note("Note_Sister", "sister", NoteAuthor.Sister, new Vector3(4.2f, 0.9f, 8f));
        Note("Note_Neighbour", "neighbour", NoteAuthor.Neighbour, new Vector3(-4.2f, 1.2f, 8f));
        Note("Note_Friend", "friend", NoteAuthor.Friend, new Vector3(-4f, 0f, 1.5f));
        Note("Note_Uncle", "uncle", NoteAuthor.Uncle, new Vector3(4f, 0f, 1.5f));
        ReadableNote map = Note("Note_Map", "map", NoteAuthor.Niece, new Vector3(-2.8f, 1.2f, 8f));
        map.imageResource = "Notes/Map";
        map.collectible = false;

        Thing<KeyItem>("Key", new Vector3(-3.5f, 1.2f, 8f), new Vector3(0.08f, 0.02f, 0.04f)).promptVerb = "verb.pickUp";
        LockBox box = Thing<LockBox>("LockBox", new Vector3(3.5f, 0.9f, 8f), new Vector3(0.5f, 0.25f, 0.35f));
        box.lid = Make("LockBox_Lid", box.transform, new Vector3(0f, 0.25f, 0.17f)).transform;
        // Gloves and Mum's note are children of the box, so Make leaves them out of placed, gives
        // them the box's layer and lets them come on with it. Their local y of 0.05 sits them
        // above the box's base.
        GlovesItem gloves = Thing<GlovesItem>("Gloves", new Vector3(-0.1f, 0.05f, 0f), new Vector3(0.2f, 0.05f, 0.12f), box.transform);
        gloves.promptVerb = "verb.pickUp";
        ReadableNote mumsNote = Note("Note_Mum", "mum", NoteAuthor.Mum, new Vector3(0.12f, 0.05f, 0f), box.transform);
        box.contents = new[] { gloves.gameObject, mumsNote.gameObject };
        Thing<TagBundle>("TagBundle", new Vector3(0f, 0.8f, 6.2f), new Vector3(0.15f, 0.05f, 0.1f));
        Thing<PocketWatch>("PocketWatch", new Vector3(2.8f, 0.9f, 8f), new Vector3(0.06f, 0.02f, 0.06f));
        Thing<DoorSign>("DoorSign", new Vector3(0f, 1.8f, 0.05f), new Vector3(0.4f, 0.25f, 0.02f));

        // Photo mode stays inside the shop; flowers kicked out of the door come back to the floor.
        GameObject photoBounds = Make("PhotoBounds", null, new Vector3(0f, 1.5f, 5f));
        photoBounds.transform.localScale = new Vector3(10f, 3f, 10f);
        photoBounds.AddComponent<PhotoContainmentBox>();
        // The reset volume spans x -3 to 3 and z -4.5 to -1.5, outside the doorway, and its target
        // sits at z 3.5 inside the shop.
        Trigger<FlowerResetVolume>("FlowerResetVolume", new Vector3(0f, 0f, -3f), new Vector3(6f, 2f, 3f)).target =
            Make("FlowerResetTarget", null, new Vector3(0f, 0f, 3.5f)).transform;

        AudioAmbientTrigger ambience = Trigger<AudioAmbientTrigger>("AmbienceTrigger", new Vector3(0f, 0f, 5f), new Vector3(10f, 3f, 10f));
        ambience.ambientAudioSet = Ambience("ShopAmbience");
        // The music trigger spans x -2 to 2 and z 4.5 to 6.5, around the flower table.
        Trigger<MusicTrigger>("MusicTrigger", new Vector3(0f, 0f, 5.5f), new Vector3(4f, 2f, 2f)).musicAsset = Music("ShopTheme");

        GameObject shopMusic = Make("ShopMusic", null, new Vector3(-4.5f, 2.2f, 9f));
        AudioSource speaker = Make("ShopMusic_Speaker", shopMusic.transform).AddComponent<AudioSource>();
        speaker.outputAudioMixerGroup = mixer.FindMatchingGroups("Music")[0];
        ShopMusicPlayer playlist = shopMusic.AddComponent<ShopMusicPlayer>();
        // Each track is silence: 95 s at 44100 Hz is 4,189,500 samples per channel.
        playlist.tracks.Add(Silence("ShopTrack_1", 95f));
        playlist.tracks.Add(Silence("ShopTrack_2", 80f));

        // Debug tools: the meadow painter with its flower prefabs, the frame counter, the pan rig.
        FlowerPainter painter = Make("FlowerPainter").AddComponent<FlowerPainter>();
        foreach (FlowerType type in new[] { FlowerType.Rose, FlowerType.Tulip, FlowerType.Daisy })
        {
            // Prefab flowers are built like the floor flowers, but at the origin and with no
            // SaveId. Flower recorded them as roots, so removing them from placed keeps them
            // switched off.
            GameObject prefab = Flower(type.ToString(), type, Vector3.zero, 0f, null);
            placed.Remove(prefab);
            painter.flowerPrefabs.Add(Engine.MakePrefab(prefab));
        }
        Make("PerfHud").AddComponent<PerfHud>();
        // The pan camera is neither tagged MainCamera nor given an audio listener, unlike the
        // cameras made by Eye.
        PanShot pan = Make("PanShotCamera", null, new Vector3(-4f, 2f, 1f)).AddComponent<PanShot>();
        pan.gameObject.AddComponent<Camera>();
        pan.startMode = PanShot.StartMode.OnSpace;
        pan.pointA = Make("PanShot_A", null, new Vector3(-4f, 2f, 1f)).transform;
        pan.pointB = Make("PanShot_B", null, new Vector3(4f, 2f, 1f)).transform;
        pan.pointA.rotation = Quaternion.Euler(15f, 35f, 0f);
        pan.pointB.rotation = Quaternion.Euler(15f, -35f, 0f);
    }

    // ------------------------------------------------------------------ pieces

    // A root is switched off until the scene is placed; a child follows its parent.
    static GameObject Make(string name, Transform parent = null, Vector3 localPosition = default)
    {
        GameObject go = new GameObject(name);
        if (parent == null)
        {
            go.SetActive(false);
            placed.Add(go);
        }
        else
        {
            go.transform.SetParent(parent, false);
            // The layer is copied only at creation. The player's CameraRoot, camera and hold
            // marker get the Player layer only because Player sets it before making them.
            go.layer = parent.gameObject.layer;
        }
        // Set after parenting, this position is relative to the parent; for a root it is the world
        // position.
        go.transform.localPosition = localPosition;
        return go;
    }

    static void Audio(UnwiseMusicAsset music)
    {
        GameObject go = Make("Audio");
        UnwiseAudioManager audio = go.AddComponent<UnwiseAudioManager>();
        audio.mainMixer = mixer;
        audio.musicManager = go.AddComponent<UnwiseMusicManager>();
        audio.defaultMusic = music;
    }

    static Camera Eye(string name, Vector3 position, Transform parent = null)
    {
        GameObject go = Make(name, parent, position);
        go.tag = "MainCamera";
        go.AddComponent<AudioListener>();
        return go.AddComponent<Camera>();
    }

    static void Player(Vector3 position)
    {
        GameObject player = Make("Player", null, position);
        player.tag = "Player";
        player.layer = LayerMask.NameToLayer("Player");
        CharacterController body = player.AddComponent<CharacterController>();
        body.height = 1.8f;
        body.radius = 0.3f;
        // A centre at half the height puts the capsule's base at the player's position and its top
        // at 1.8.
        body.center = new Vector3(0f, 0.9f, 0f);
        Transform eyes = Make("CameraRoot", player.transform, new Vector3(0f, 1.6f, 0f)).transform;
        Camera view = Eye("PlayerCamera", Vector3.zero, eyes);
        player.AddComponent<FirstPersonController>().cameraRoot = eyes;
        PlayerCarry carry = player.AddComponent<PlayerCarry>();
        carry.viewCamera = view;
        carry.holdMarker = Make("HoldMarker", view.transform, new Vector3(0.25f, -0.3f, 0.55f)).transform;
        player.AddComponent<FlowerWaker>();
    }

    // A box on the floor (or on whatever parent): collider and renderer, standing on its position.
    static GameObject Solid(string name, Vector3 position, Vector3 size, Transform parent = null)
    {
        GameObject go = Make(name, parent, position);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        // A centre at half the height stands the box on its position: the counter, at y 0 and 0.9
        // high, spans y 0 to 0.9.
        box.center = new Vector3(0f, size.y * 0.5f, 0f);
        go.AddComponent<MeshRenderer>();
        return go;
    }

    static T Thing<T>(string name, Vector3 position, Vector3 size, Transform parent = null) where T : Component
    {
        return Solid(name, position, size, parent).AddComponent<T>();
    }

    static T Trigger<T>(string name, Vector3 position, Vector3 size) where T : Component
    {
        // Triggers are always roots and have no renderer. They use the same standing box as Solid,
        // with isTrigger set.
        GameObject go = Make(name, null, position);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.center = new Vector3(0f, size.y * 0.5f, 0f);
        box.isTrigger = true;
        return go.AddComponent<T>();
    }

    static ReadableNote Note(string name, string noteId, NoteAuthor author, Vector3 position, Transform parent = null)
    {
        ReadableNote note = Thing<ReadableNote>(name, position, new Vector3(0.21f, 0.005f, 0.3f), parent);
        note.noteId = noteId;
        note.author = author;
        return note;
    }

    // A flower lying on the floor: stem capsule and bloom sphere on the Flowers layer, a swatch per palette colour.
    static GameObject Flower(string name, FlowerType type, Vector3 position, float yaw, string saveId)
    {
        // The 0.07 lift equals the bloom radius, so the bloom sphere touches y 0. Pitching 90
        // about x lays the stem's local up axis flat before the yaw turns it.
        GameObject go = Make(name, null, position + new Vector3(0f, 0.07f, 0f));
        go.transform.rotation = Quaternion.Euler(90f, yaw, 0f);
        go.layer = LayerMask.NameToLayer("Flowers");
        CapsuleCollider stem = go.AddComponent<CapsuleCollider>();
        stem.radius = 0.03f;
        stem.height = 0.5f;
        stem.center = new Vector3(0f, 0.25f, 0f);
        SphereCollider bloom = go.AddComponent<SphereCollider>();
        bloom.radius = 0.07f;
        bloom.center = new Vector3(0f, 0.5f, 0f);
        CarryableItem item = go.AddComponent<CarryableItem>();
        item.flowerType = type;
        item.displayName = type.ToString();
        FlowerTint tint = go.AddComponent<FlowerTint>();
        tint.swatchMaterials = Swatches(type);
        go.AddComponent<MeshRenderer>().sharedMaterial = tint.swatchMaterials[FlowerPalette.Natural];
        if (saveId != null) go.AddComponent<SaveId>().id = saveId;
        return go;
    }

    // One material per palette swatch, shared by the species; Natural carries the species' own colour.
    static Material[] Swatches(FlowerType type)
    {
        if (swatchSets.TryGetValue(type, out Material[] set)) return set;
        // Daisy, and any type other than Rose and Tulip, gets the near-white colour.
        Color natural = type == FlowerType.Rose ? new Color(0.8f, 0.1f, 0.2f)
            : type == FlowerType.Tulip ? new Color(1f, 0.75f, 0.2f) : new Color(1f, 1f, 0.95f);
        set = new Material[FlowerPalette.Count];
        for (int i = 0; i < set.Length; i++)
        {
            // Only the Natural slot takes the species colour; every other slot takes the palette's
            // colour, so the rose and tulip sets differ only in that slot.
            Color color = i == FlowerPalette.Natural ? natural : FlowerPalette.Swatches[i].color;
            set[i] = new Material(Shader.Find("HDRP/Lit")) { name = type + "_" + FlowerPalette.NameOf(i), color = color };
            set[i].SetColor("_BaseColor", color);
        }
        return swatchSets[type] = set;
    }

    // A basket on the table: three slots in its first ring, and its species tag left switched off.
    static void Basket(string name, FlowerType type, string saveId, Vector3 position)
    {
        GameObject go = Solid(name, position, new Vector3(0.6f, 0.3f, 0.6f));
        Transform slots = Make(name + "_Slots", go.transform, new Vector3(0f, 0.1f, 0f)).transform;
        for (int i = 0; i < 3; i++)
        {
            // The three slots sit 0.15 apart at x -0.15, 0 and 0.15, and 0.1 above the basket's
            // base.
            Make(name + "_R1_S" + (i + 1), slots, new Vector3(-0.15f + 0.15f * i, 0f, 0f));
        }
        // The tag hangs at z -0.31, just in front of the basket's front face (half of 0.6 is 0.3).
        // Because it is switched off itself, it stays off when the basket's root comes on.
        GameObject tag = Make(name + "_Tag", go.transform, new Vector3(0f, 0.15f, -0.31f));
        tag.SetActive(false);
        FlowerContainer basket = go.AddComponent<FlowerContainer>();
        basket.acceptedType = type;
        basket.slotsParent = slots;
        basket.speciesTag = tag;
        go.AddComponent<SaveId>().id = saveId;
    }

    /// <summary>
    /// The clip is stereo and not streamed. Its length in samples is seconds times 44100, so a 4 s
    /// header is 176,400 samples.
    /// </summary>
    static AudioClip Silence(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100f), 2, 44100, false);

    static UnwiseMusicAsset Music(string name)
    {
        UnwiseMusicAsset music = ScriptableObject.CreateInstance<UnwiseMusicAsset>();
        music.name = name;
        music.header = Silence(name + "_Header", 4f);
        music.mainLoop = Silence(name + "_Loop", 60f);
        return music;
    }

    static AmbientAudioSet Ambience(string name)
    {
        UnwiseAudioClip bed = ScriptableObject.CreateInstance<UnwiseAudioClip>();
        bed.name = name + "_Bed";
        bed.clip = Silence(bed.name, 30f);
        bed.loop = true;
        bed.mixer = "Ambience";
        UnwiseAudioClip creak = ScriptableObject.CreateInstance<UnwiseAudioClip>();
        creak.name = name + "_Creak";
        creak.clip = Silence(creak.name, 1.5f);
        creak.mixer = "Ambience";
        AmbientAudioSet set = ScriptableObject.CreateInstance<AmbientAudioSet>();
        set.name = name;
        set.baseLayer = bed;
        set.OneOffSets = new[]
        {
            new AmbientAudioSet.IntermittentOneOffSet
            {
                playableAsset = creak, waitRange_lowEnd = 8f, waitRange_highEnd = 20f, distanceRange_lowEnd = 2f, distanceRange_highEnd = 5f
            }
        };
        return set;
    }
}
