/*
 * Plays one music asset as an optional one-shot header followed by a looping main clip, using two
 * AudioSources added to the given GameObject and routed to the first mixer group matching "Music".
 * Both clips are scheduled on the DSP clock, so the loop starts exactly when the header ends.
 * After Play, the owner calls Tick every frame; Tick does nothing until FadeOut is called. Once
 * the fade reaches zero, Tick stops and destroys both sources and sets IsDone.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

internal class UnwiseMusicSourceSet
{
	private float volumeTarget = 1.0f;
	/// <summary>
	/// Volume per second removed during a fade; FadeOut sets it, and Tick uses it.
	/// </summary>
	private float fadePerSecond = 1.0f;

	public bool IsFadingOut { get; private set; } = false;
	public bool IsDone      { get; private set; } = false;

	public UnwiseMusicAsset myAsset;
	private AudioSource headerSource;
	private AudioSource loopSource;
	
	public void Play(UnwiseMusicAsset asset, GameObject onGO)
	{
		myAsset = asset;
		
		headerSource = onGO.AddComponent<AudioSource>();
		loopSource = onGO.AddComponent<AudioSource>();
		headerSource.playOnAwake = false;
		loopSource.playOnAwake = false;
		headerSource.loop = false;
		loopSource.loop = true;
		
		if (UnwiseAudioManager.instance != null && UnwiseAudioManager.instance.mainMixer != null)
		{
			var groups = UnwiseAudioManager.instance.mainMixer.FindMatchingGroups("Music");
			if (groups.Length != 0)
			{
				headerSource.outputAudioMixerGroup = groups[0];
				loopSource.outputAudioMixerGroup = groups[0];
			}
		}
		
		headerSource.bypassReverbZones = true;
		loopSource.bypassReverbZones = true;
		headerSource.reverbZoneMix = 0;
		loopSource.reverbZoneMix = 0;
		headerSource.volume = asset.volume;
		loopSource.volume = asset.volume;
		volumeTarget = asset.volume;
		
		// The 0.05 s lead puts both schedule times in the future on the audio clock. With a 4 s
		// header, the loop starts at dspTime + 4.05.
		var time = AudioSettings.dspTime + 0.05;
		if (asset.header != null)
		{
			headerSource.clip = asset.header;
			headerSource.PlayScheduled(time);
			if (asset.mainLoop != null)
			{
				loopSource.clip = asset.mainLoop;
				loopSource.PlayScheduled(time + asset.header.length);
			}
		}
		else
		{
			// With no header, only the loop is scheduled; the header source stays without a clip.
			loopSource.clip = asset.mainLoop;
			loopSource.PlayScheduled(time);
		}
	}
	
	public void FadeOut(float fadeSeconds = 1.0f)
	{
		if (fadeSeconds > 0.0f)
		{
			// The rate comes from the current volume: at 0.8 over 2 s, it is 0.4 per second, so
			// the fade takes the requested time even if it begins mid-fade.
			fadePerSecond = volumeTarget / fadeSeconds;
		}
		else
		{
			// A zero or negative duration lets a single Tick reach silence.
			fadePerSecond = float.MaxValue;
		}
		IsFadingOut = true;
	}
	
	public void Tick(float dt)
	{
		if (IsDone)
		{
			return;
		}

		// Uses Unity's destroyed-object check, so sources removed from outside, such as with their
		// GameObject, also end the set.
		if (!headerSource && !loopSource)
		{
			IsDone = true;
			return;
		}

		if (IsFadingOut)
		{
			volumeTarget = Mathf.MoveTowards(volumeTarget, 0.0f, fadePerSecond * dt);
			if (headerSource)
			{
				headerSource.volume = volumeTarget;
			}
			if (loopSource)
			{
				loopSource.volume = volumeTarget;
			}

			// Approximately is used because MoveTowards reaches zero exactly, but float steps may
			// leave a tiny residue.
			if (Mathf.Approximately(volumeTarget, 0.0f))
			{
				if (headerSource)
				{
					headerSource.Stop();
					Object.Destroy(headerSource);
					headerSource = null;
				}
				if (loopSource)
				{
					loopSource.Stop();
					Object.Destroy(loopSource);
					loopSource = null;
				}
				IsDone = true;
				return;
			}
		}
	}
}
