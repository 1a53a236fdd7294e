using System.Collections.Generic;
using UnityEngine;

// ShopMusicPlayer, a playlist that runs on the audio clock instead of on Update's frame clock.
//
// Each speaker gets a persistent pair of AudioSources, and the next track is *scheduled* on the other one while the
// current one is still playing, so the transition waits on DSP time and cannot be early, late or doubled by a hitch.
public class ShopMusicPlayer : MonoBehaviour
{
    [Tooltip("Played in order, or shuffled. Loops when it runs out.")]
    public List<AudioClip> tracks = new List<AudioClip>();
    [Tooltip("The authored speaker sources. Left empty, every AudioSource under this object is a speaker.")]
    public List<AudioSource> speakers = new List<AudioSource>();
    public bool shuffle = true;
    [Tooltip("Silence between tracks, in seconds.")]
    public float gapSeconds = 2f;
    [Tooltip("Delay before the first track starts, in seconds.")]
    public float firstTrackDelay = 1f;
    [Tooltip("How far ahead of a track's end the next one is scheduled. Must be longer than a frame hitch.")]
    public float queueAheadSeconds = 1f;

    /// <summary>
    /// pair[0] is the authored source and pair[1] is its clone on the same GameObject.
    /// </summary>
    private class Speaker
    {
        public AudioSource[] pair = new AudioSource[2]; // [0] and [1], the two that ping-pong the clips
    }

    private readonly List<Speaker> liveSpeakers = new List<Speaker>();
    private readonly List<int> playOrder = new List<int>();
    private int playOrderPosition;

    /// <summary>
    /// All speakers share one activeSlot, so they switch sources together.
    /// </summary>
    private int activeSlot;        // which of pair[0] / pair[1] is playing the current track
    private bool nextQueued;       // true once the next track has been scheduled on the other slot
    private double currentTrackEndDsp;
    private double nextTrackStartDsp;
    private AudioClip currentClip;
    private AudioClip nextClip;

    public AudioClip CurrentTrack => currentClip;
    public string CurrentTrackName => currentClip != null ? currentClip.name : "";

    void Awake()
    {
        // This is filled before any clones are added, so clones never count as speakers.
        if (speakers.Count == 0)
            speakers.AddRange(GetComponentsInChildren<AudioSource>());

        foreach (AudioSource authored in speakers)
        {
            if (authored == null) continue;
            Speaker speaker = new Speaker();
            speaker.pair[0] = authored;
            speaker.pair[1] = CloneSource(authored);
            foreach (AudioSource source in speaker.pair)
            {
                // Cleared so nothing plays until it is scheduled. Looping is off because the next
                // track is queued instead.
                source.playOnAwake = false;
                source.loop = false;
                source.clip = null;
            }
            liveSpeakers.Add(speaker);
        }
    }

    void Start()
    {
        // With no tracks or speakers, currentClip stays null and Update does nothing.
        if (tracks.Count == 0 || liveSpeakers.Count == 0) return;
        BuildPlayOrder();
        if (playOrder.Count == 0) return;
        currentClip = TakeNextClip();
        // At least 0.1 s of lead time, so a zero or negative delay still schedules in the future.
        double start = AudioSettings.dspTime + Mathf.Max(0.1f, firstTrackDelay);
        ScheduleOnSlot(activeSlot, currentClip, start);
        currentTrackEndDsp = start + ClipSeconds(currentClip);
    }

    void Update()
    {
        if (currentClip == null) return;

        double now = AudioSettings.dspTime;

        // Close to the end of the current track, the next one is scheduled on the other slot of every speaker.
        if (!nextQueued && now >= currentTrackEndDsp - queueAheadSeconds)
        {
            nextClip = TakeNextClip();
            // The gap is counted from the end of the current clip, not from now.
            nextTrackStartDsp = currentTrackEndDsp + gapSeconds;
            ScheduleOnSlot(1 - activeSlot, nextClip, nextTrackStartDsp);
            nextQueued = true;
        }

        // The scheduled start has passed: the other slot is playing and the queue retires.
        if (nextQueued && now >= nextTrackStartDsp)
        {
            activeSlot = 1 - activeSlot;
            currentClip = nextClip;
            currentTrackEndDsp = nextTrackStartDsp + ClipSeconds(currentClip);
            nextQueued = false;
        }
    }

    // Drops the pending transition and plays the next track after the gap.
    public void Skip()
    {
        if (currentClip == null || tracks.Count == 0) return;
        foreach (Speaker speaker in liveSpeakers)
        {
            // Both slots stop, which drops any track already scheduled on the idle one.
            speaker.pair[0].Stop();
            speaker.pair[1].Stop();
        }
        currentClip = TakeNextClip();
        double start = AudioSettings.dspTime + gapSeconds;
        // Reuses activeSlot, so the slots keep alternating from here.
        ScheduleOnSlot(activeSlot, currentClip, start);
        currentTrackEndDsp = start + ClipSeconds(currentClip);
        nextQueued = false;
    }

    // The *only* place PlayScheduled is called, so every speaker starts the same track on the same sample.
    private void ScheduleOnSlot(int slot, AudioClip clip, double startDsp)
    {
        foreach (Speaker speaker in liveSpeakers)
        {
            AudioSource source = speaker.pair[slot];
            source.clip = clip;
            source.PlayScheduled(startDsp);
        }
    }

    private static double ClipSeconds(AudioClip clip)
    {
        // Computed in double to match dspTime. For example, 441000 samples at 44100 Hz is 10 s.
        return (double)clip.samples / (double)clip.frequency;
    }

    private AudioClip TakeNextClip()
    {
        // Running off the end rebuilds the order, reshuffling it when shuffle is on.
        if (playOrderPosition >= playOrder.Count) BuildPlayOrder();
        AudioClip clip = tracks[playOrder[playOrderPosition]];
        playOrderPosition++;
        return clip;
    }

    // Tracks with no clip are skipped.
    private void BuildPlayOrder()
    {
        // Read before clearing, so the new order can avoid opening with the track that just
        // played. It is -1 on the first build.
        int last = playOrder.Count > 0 ? playOrder[playOrder.Count - 1] : -1;
        playOrder.Clear();
        playOrderPosition = 0;
        for (int i = 0; i < tracks.Count; i++)
            if (tracks[i] != null) playOrder.Add(i);
        if (!shuffle || playOrder.Count < 2) return;
        // Fisher-Yates shuffle: each position swaps with a random index at or below it.
        for (int i = playOrder.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (playOrder[i], playOrder[j]) = (playOrder[j], playOrder[i]);
        }
        // A reshuffle does not repeat the last track.
        if (playOrder[0] == last)
            (playOrder[0], playOrder[playOrder.Count - 1]) = (playOrder[playOrder.Count - 1], playOrder[0]);
    }

    // Every setting and curve copied from the authored source.
    private static AudioSource CloneSource(AudioSource authored)
    {
        // Added to the authored source's GameObject, so the clone shares its position and 3D
        // placement.
        AudioSource clone = authored.gameObject.AddComponent<AudioSource>();
        clone.outputAudioMixerGroup = authored.outputAudioMixerGroup;
        clone.volume = authored.volume;
        clone.pitch = authored.pitch;
        clone.priority = authored.priority;
        clone.panStereo = authored.panStereo;
        clone.spatialBlend = authored.spatialBlend;
        clone.spatialize = authored.spatialize;
        clone.spatializePostEffects = authored.spatializePostEffects;
        clone.rolloffMode = authored.rolloffMode;
        clone.minDistance = authored.minDistance;
        clone.maxDistance = authored.maxDistance;
        clone.spread = authored.spread;
        clone.dopplerLevel = authored.dopplerLevel;
        clone.reverbZoneMix = authored.reverbZoneMix;
        clone.bypassEffects = authored.bypassEffects;
        clone.bypassListenerEffects = authored.bypassListenerEffects;
        clone.bypassReverbZones = authored.bypassReverbZones;
        clone.ignoreListenerPause = authored.ignoreListenerPause;
        clone.ignoreListenerVolume = authored.ignoreListenerVolume;
        clone.SetCustomCurve(AudioSourceCurveType.CustomRolloff, authored.GetCustomCurve(AudioSourceCurveType.CustomRolloff));
        clone.SetCustomCurve(AudioSourceCurveType.SpatialBlend, authored.GetCustomCurve(AudioSourceCurveType.SpatialBlend));
        clone.SetCustomCurve(AudioSourceCurveType.Spread, authored.GetCustomCurve(AudioSourceCurveType.Spread));
        clone.SetCustomCurve(AudioSourceCurveType.ReverbZoneMix, authored.GetCustomCurve(AudioSourceCurveType.ReverbZoneMix));
        return clone;
    }
}
