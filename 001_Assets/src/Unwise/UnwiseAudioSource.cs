using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

//unobtrusively manage an audio source component
public class UnwiseAudioSource : MonoBehaviour {
	/// <summary>
	/// One child AudioSource per playable name, created lazily. This is null until the first Play.
	/// </summary>
	public Dictionary<string, AudioSource> managedAudioSources;
	
	//STATE FUNCTIONALITY STUBBED OUT
	//i use this for my own stuff a ton
	//this is the bare bones of how i do it, to keep track of what kind of audio to play
	public Dictionary<string, string> states;
	public Dictionary<string, float> scalars;

	//adjust volume.
	public Dictionary<string, float[]> volumeTargets;
	/// <summary>
	/// Scaled Time.time of the last Play for each name. CleanUp uses it for its 15s rule.
	/// </summary>
	public Dictionary<string, float> playTimes;
	
	/// <summary>
	/// Reset only when Play creates a new source, so 3D settings are applied once, on the Play that
	/// creates each source.
	/// </summary>
	bool hasAppliedSettingsForThisEvent;
	bool isUpdatingVolumes;
	
	void Start(){
		if(UnwiseAudioManager.instance!=null){
			UnwiseAudioManager.instance.RegisterUnwiseAudioSource(this);
		}
	}

	void OnDestroy(){
		if(UnwiseAudioManager.instance!=null){
			UnwiseAudioManager.instance.UnregisterUnwiseAudioSource(this);
		}
	}

	//attempt to create an audio source to play this audio
	public void Play(UnwisePlayableData data, float delay, float fadeTime){
		// A missing clip is rejected before anything is allocated.
		if(data.clip==null){
			Debug.Log("got an audio source play command with null data");
			return;
		}
		if(managedAudioSources==null){
			managedAudioSources = new Dictionary<string, AudioSource>();
		}
		if(!managedAudioSources.ContainsKey(data.playableName)){
			managedAudioSources[data.playableName] = CreateManagedAudioSource(data.playableName);
			hasAppliedSettingsForThisEvent = false;
		}
		if(volumeTargets==null){
			volumeTargets = new Dictionary<string, float[]>();
		}
		if(playTimes==null){
			playTimes = new Dictionary<string, float>();
		}
		
		
		if(fadeTime!=0){
			// Target volume is 1+volumeMod, and the rate reaches it from 0 in fadeTime. For
			// example, volumeMod -0.5 over 2s gives target 0.5 at 0.25/s.
			volumeTargets[data.playableName] = new float[] {
				1+data.volumeMod,
				(1/fadeTime)*(1+data.volumeMod)
			};
		}else{
			// With no fade the rate is 10000 times the target, so any ramp finishes in about one
			// frame.
			volumeTargets[data.playableName] = new float[] {
				1+data.volumeMod,
				10000*(1+data.volumeMod)
			};
		}
		AudioSource targetAudioSource = managedAudioSources[data.playableName];
		playTimes[data.playableName] = Time.time;
		
		if(UnwiseAudioManager.instance!=null && !String.IsNullOrEmpty(data.mixer)){
			var foundGroups = UnwiseAudioManager.instance.mainMixer.FindMatchingGroups(data.mixer);
			if(foundGroups.Length > 0){
				targetAudioSource.outputAudioMixerGroup = foundGroups[0];
			}
		}
		
		targetAudioSource.playOnAwake = false;
		targetAudioSource.clip = data.clip;
		targetAudioSource.loop = data.loop;
		// pitchMod plus a random value in 1±pitchModRange. For example, 0 and 0.1 give 0.9 to 1.1.
		targetAudioSource.pitch = data.pitchMod+UnityEngine.Random.Range(1-data.pitchModRange, 1+data.pitchModRange);
		
		if(!hasAppliedSettingsForThisEvent){
			hasAppliedSettingsForThisEvent = true;
			if(data.settings3D==null){
				targetAudioSource.spatialBlend = 0;
			}else{
				Unwise3DSettings settings = data.settings3D;
				
				targetAudioSource.spatialBlend = settings.spatialBlend;
				targetAudioSource.spatialize = settings.spatialize;
				targetAudioSource.reverbZoneMix = settings.reverbZoneMix;
				targetAudioSource.dopplerLevel = settings.dopplerLevel;
				targetAudioSource.spread = settings.spread;
				targetAudioSource.rolloffMode = settings.rolloffMode;
				targetAudioSource.minDistance = settings.minDistance;
				targetAudioSource.maxDistance = settings.maxDistance;
				targetAudioSource.priority = settings.priority;
				if(targetAudioSource.rolloffMode == AudioRolloffMode.Custom){
					targetAudioSource.SetCustomCurve(
						AudioSourceCurveType.CustomRolloff,
						settings.customVolumeRolloff
					);
				}
			}
		}

		// Fire playback / delay / fade. These only run when the source wasn't
		// currently playing (or was non-looping).
		if(!targetAudioSource.isPlaying || !data.loop){
			if(delay==0 && fadeTime==0){
				targetAudioSource.volume = volumeTargets[data.playableName][0];
				// PlayOneShot lets copies overlap, while Play restarts the clip.
				if(data.allowOverlap && !data.loop){
					targetAudioSource.PlayOneShot(data.clip);
				}else{
					targetAudioSource.Play();
				}
			}else if(delay!=0 && fadeTime==0){
				targetAudioSource.volume = volumeTargets[data.playableName][0];
				StartCoroutine(PlayAudioSourceAfterDelay(targetAudioSource, delay));
			}else if(delay==0 && fadeTime!=0){
				// Starts silent, and UpdateVolumes ramps it up to the target.
				targetAudioSource.volume = 0;
				targetAudioSource.Play();
				
				if(!isUpdatingVolumes){
					StartCoroutine(UpdateVolumes());
				}
			}else{
				StartCoroutine(PlayAudioSourceAfterDelayWithFade(targetAudioSource, delay));
			}
		}
	}
	
	//add some components to the new object to mark it as belonging to this GameObject
	//then parent it to this game object
	AudioSource CreateManagedAudioSource(string playableName){
		GameObject go = new GameObject("AudioSource_"+playableName);
		// The child sits at zero local offset, so 3D position follows the host.
		go.transform.SetParent(transform);
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		// Marker component for sources this component created.
		go.AddComponent<UnwiseManagedAudioObject>();
		AudioSource src = go.AddComponent<AudioSource>();
		src.playOnAwake = false;
		return src;
	}

	IEnumerator PlayAudioSourceAfterDelay(AudioSource source, float delay){
		yield return new WaitForSecondsRealtime(delay);
		if(source == null){
			// Source can vanish across this wait if the host was destroyed
			// (CleanUp pruned it, scene change, etc.).
			Debug.LogWarning("[UnwiseAudio] Skipped delayed Play — AudioSource was destroyed during the delay window on " + gameObject.name + ". Likely a Stop/StopAll/CleanUp on the same UnwiseAudioSource fired before the delay elapsed.");
			yield break;
		}
		source.Play();
	}

	IEnumerator PlayAudioSourceAfterDelayWithFade(AudioSource source, float delay){
		yield return new WaitForSecondsRealtime(delay);
		if(source == null){
			Debug.LogWarning("[UnwiseAudio] Skipped delayed Play (with fade) — AudioSource was destroyed during the delay window on " + gameObject.name + ". Likely a Stop/StopAll/CleanUp on the same UnwiseAudioSource fired before the delay elapsed.");
			yield break;
		}
		source.volume = 0;
		source.Play();
		if(!isUpdatingVolumes){
			StartCoroutine(UpdateVolumes());
		}
	}
	
	public void Stop(string playableName, float delay, float fadeTime){
		if(managedAudioSources==null){
			return;
		}
		if(!managedAudioSources.ContainsKey(playableName)){
			return;
		}
		
		if(delay==0){
			// The rate is taken from the current volume so the fade reaches 0 in fadeTime. For
			// example, 0.8 over 2s gives 0.4/s. volumeTargets always exists here because Play
			// creates it together with managedAudioSources.
			volumeTargets[playableName] = new float[] {
				0,
				(1/fadeTime)*managedAudioSources[playableName].volume
			};
		}
		if(delay==0 && fadeTime==0){
			managedAudioSources[playableName].Stop();
			managedAudioSources[playableName].clip = null;
		}else if(delay!=0){
			// A delayed fade recomputes its rate from the volume at the moment the delay ends.
			StartCoroutine(StopAfterDelay(playableName, managedAudioSources[playableName], delay, fadeTime));
		}else if(fadeTime!=0){
			if(!isUpdatingVolumes){
				StartCoroutine(UpdateVolumes());
			}
		}
	}
	
	// Disabling the host mid-fade stops the UpdateVolumes coroutine,
	// so reset the flag to let the next fade start a new one.
	void OnDisable(){
		isUpdatingVolumes = false;
	}

	IEnumerator StopAfterDelay(string playableName, AudioSource source, float delay, float fadeTime){
		yield return new WaitForSecondsRealtime(delay);
		if(source == null){
			Debug.LogWarning("[UnwiseAudio] Skipped delayed Stop — AudioSource was destroyed during the delay window on " + gameObject.name + ".");
			yield break;
		}
		if(fadeTime!=0){
			Stop(playableName, 0, fadeTime);
			yield break;
		}
		source.Stop();
		source.clip = null;
	}
	
	public void StopAll(){
		if(managedAudioSources==null){
			return;
		}
		foreach(KeyValuePair<string, AudioSource> pair in managedAudioSources){
			DestroyManagedSource(pair.Value);
		}
		// Cleared after the loop, because the dictionary cannot change while it is being
		// enumerated.
		managedAudioSources.Clear();
	}
	
	IEnumerator UpdateVolumes(){
		isUpdatingVolumes = true;
		bool everythingsUpdatedSir = false;
		while(!everythingsUpdatedSir){
			everythingsUpdatedSir = true;
			// Every managed name needs a volumeTargets entry, and Play always writes both.
			foreach(KeyValuePair<string, AudioSource> pair in managedAudioSources){
				AudioSource source = managedAudioSources[pair.Key];
				if(source == null){
					continue;
				}
				float[] targetFloats = volumeTargets[pair.Key];
				// Scaled deltaTime, so source fades freeze when timeScale is 0, unlike bus fades.
				source.volume = Mathf.MoveTowards(source.volume, targetFloats[0], targetFloats[1]*Time.deltaTime);
				// Any source that reaches 0 is stopped and its clip cleared, so later Play calls
				// start it fresh.
				if(source.volume == 0){
					source.Stop();
					source.clip = null;
				}
				if(source.volume!=targetFloats[0]){
					everythingsUpdatedSir = false;
				}
			}
			
			yield return null;
		}
		isUpdatingVolumes = false;
	}
	
	public void SetState(string stateType, string stateName){
		if(states==null){
			states = new Dictionary<string, string>();
		}
		states[stateType] = stateName;
	}
	
	public string GetState(string stateType){
		if(states!=null){
			if(states.ContainsKey(stateType)){
				return states[stateType];
			}
		}
		// Returns the string "NULL", not null, when the state is unset.
		return "NULL";
	}
	
	public void SetScalar(string scalarName, float value){
		if(scalars==null){
			scalars = new Dictionary<string, float>();
		}
		scalars[scalarName] = value;
	}
	
	public void CleanUp(){
		//clean up any old audiosources that are no longer playing
		if(managedAudioSources==null){
			return;
		}
		// Keys are collected first, because the dictionary cannot be modified during enumeration.
		List<string> sourcesToRemove = new List<string>();
		foreach(KeyValuePair<string, AudioSource> pair in managedAudioSources){
			AudioSource source = pair.Value;
			if(source == null){
				sourcesToRemove.Add(pair.Key);
			}else if(!source.isPlaying && !source.loop && playTimes.ContainsKey(pair.Key) && Time.time-playTimes[pair.Key] > 15){
				// Prune non-looping sources that haven't been played for 15s.
				sourcesToRemove.Add(pair.Key);
			}
		}
		for(int i = 0; i<sourcesToRemove.Count; i++){
			string removeKey = sourcesToRemove[i];
			AudioSource removeSrc;
			if(managedAudioSources.TryGetValue(removeKey, out removeSrc)){
				DestroyManagedSource(removeSrc);
			}
			managedAudioSources.Remove(removeKey);
			playTimes?.Remove(removeKey);
			volumeTargets?.Remove(removeKey);
		}
		
		//destroy self if there are no managed audio sources
		if(managedAudioSources.Count==0){
			// Removes only this component, and the host GameObject stays.
			Destroy(this);
		}
	}

	// Tear down an AudioSource we manage. A source on its own child
	// AudioSource_<name> GameObject is removed by destroying that GameObject.
	void DestroyManagedSource(AudioSource source){
		if(source == null)
			return;
		source.Stop();
		// Only children made by CreateManagedAudioSource (matching name prefix and parent) are
		// destroyed, never the host itself.
		if(source.gameObject != gameObject
		   && source.gameObject.name.StartsWith("AudioSource_")
		   && source.transform.parent == transform){
			Destroy(source.gameObject);
			return;
		}
		// Defensive: source is stuck on us somehow. Tear down the filter
		// (if any) first, then the source itself.
		AudioLowPassFilter residualFilter = source.GetComponent<AudioLowPassFilter>();
		if(residualFilter != null)
			Destroy(residualFilter);
		Destroy(source);
	}
}
