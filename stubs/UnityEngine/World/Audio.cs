// Stand-in for Unity: silent audio on a clock (AudioSource, AudioClip, listener, filter, settings) and UnityEngine.Audio's mixer.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public enum AudioSourceCurveType { CustomRolloff = 0, SpatialBlend = 1, ReverbZoneMix = 2, Spread = 3 }

    public static class AudioSettings
    {
        /// <summary>
        /// Unity counts dspTime from the samples its audio system has processed; here it simply
        /// follows Time.realtimeSinceStartup.
        /// </summary>
        public static double dspTime => (double)Time.realtimeSinceStartup;
    }

    public class AudioClip : Object
    {
        AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        // A silent clip of the given size.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create: invalid clip size");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public AnimationCurve customCutoffCurve { get; set; }
    }

    // Plays nothing, but keeps Unity's timing: the clip runs on AudioSettings.dspTime at its pitch.
    public class AudioSource : Behaviour
    {
        bool started;          // Play/PlayScheduled called and not stopped
        bool paused;
        double startDsp;       // when position `startAt` plays
        float startAt;
        float stoppedTime;     // `time` while not started
        double oneShotsEnd;
        AnimationCurve rolloffCurve, blendCurve, spreadCurve, reverbCurve;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        /// <summary>
        /// Apart from pitch, which sets how fast time advances, none of these settings (nor
        /// AudioListener.volume) changes anything here, while in Unity they shape the sound.
        /// </summary>
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool spatialize { get; set; }
        public bool spatializePostEffects { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float minDistance { get; set; } = 1f;
        public float panStereo { get; set; }
        public float pitch { get; set; } = 1f;
        public float reverbZoneMix { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public float volume { get; set; } = 1f;
        public int priority { get; set; } = 128;

        static double Now => AudioSettings.dspTime;

        public bool isPlaying
        {
            get
            {
                Settle();
                return isActiveAndEnabled && ((started && !paused) || oneShotsEnd > Now);
            }
        }

        public float time
        {
            get
            {
                Settle();
                if (!started) return stoppedTime;
                float at = Raw();
                return loop ? at % Length : at;
            }
            set
            {
                Settle();
                if (!started) { stoppedTime = value; return; }
                startAt = value;
                if (!paused) startDsp = Math.Max(Now, startDsp);
            }
        }

        public void Play() => PlayScheduled(Now);

        public void PlayScheduled(double time)
        {
            Settle();
            if (clip == null || !isActiveAndEnabled) return;
            startAt = started ? 0f : stoppedTime;
            stoppedTime = 0f;
            startDsp = Math.Max(time, Now);
            started = true;
            paused = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null || !isActiveAndEnabled) return;
            oneShotsEnd = Math.Max(oneShotsEnd, Now + clip.length / Math.Max(0.01f, Math.Abs(pitch)));
        }

        public void Pause()
        {
            Settle();
            if (!started || paused) return;
            startAt = time;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            startDsp = Math.Max(Now, startDsp);
        }

        public void Stop()
        {
            started = false;
            paused = false;
            stoppedTime = 0f;
            oneShotsEnd = 0;
        }

        public AnimationCurve GetCustomCurve(AudioSourceCurveType type)
        {
            AnimationCurve curve = type switch
            {
                AudioSourceCurveType.CustomRolloff => rolloffCurve,
                AudioSourceCurveType.SpatialBlend => blendCurve,
                AudioSourceCurveType.Spread => spreadCurve,
                _ => reverbCurve
            };
            return curve != null ? new AnimationCurve(curve.keys) : new AnimationCurve();
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            AnimationCurve copy = curve != null ? new AnimationCurve(curve.keys) : null;
            switch (type)
            {
                case AudioSourceCurveType.CustomRolloff: rolloffCurve = copy; break;
                case AudioSourceCurveType.SpatialBlend: blendCurve = copy; break;
                case AudioSourceCurveType.Spread: spreadCurve = copy; break;
                default: reverbCurve = copy; break;
            }
        }

        float Length => clip != null ? clip.length : 0f;

        // Unwrapped position in the clip now; before a scheduled start it is the start position.
        float Raw() => paused ? startAt : startAt + (float)Math.Max(0.0, Now - startDsp) * Math.Abs(pitch);

        // A clip that ran out stops by itself, and its time goes back to 0.
        void Settle()
        {
            if (started && !paused && (Length <= 0f || (!loop && Raw() >= Length)))
            {
                started = false;
                stoppedTime = 0f;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup()
        {
        }

        public AudioMixer audioMixer { get; internal set; }
    }

    // Named groups, each with an exposed float parameter `<Group>_Volume` (dB, 0 by default).
    public class AudioMixer : Object
    {
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        public AudioMixer(params string[] groupNames)
        {
            foreach (string group in groupNames)
            {
                groups.Add(new AudioMixerGroup { name = group, audioMixer = this });
                exposed[group + "_Volume"] = 0f;
            }
        }

        // Exact names first, then names containing the path.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            List<AudioMixerGroup> found = groups.FindAll(g => g.name == subPath);
            found.AddRange(groups.FindAll(g => g.name != subPath && g.name.Contains(subPath ?? "", StringComparison.Ordinal)));
            return found.ToArray();
        }

        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);

        /// <summary>
        /// The value is only stored; in Unity an exposed parameter drives the mixer.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            return true;
        }
    }
}
