using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Scene-wide singleton. It drives mixer bus fades, ambience and name-based audio events.
/// </summary>
public class UnwiseAudioManager : MonoBehaviour {
	public static UnwiseAudioManager instance;
	
	public AudioMixer mainMixer;
	public UnwiseMusicManager musicManager;
	[Header("Played on Start if assigned")]
	public AmbientAudioSet defaultAmbientSet = null;
	public UnwiseMusicAsset defaultMusic = null;
	/// <summary>
	/// Each name must match an exposed mixer parameter with the suffix "_Volume". For example,
	/// "Music" reads and writes "Music_Volume".
	/// </summary>
	public static string[] mixerNames = {
		"Master",
		"InGame",
		"Ambience",
		"SFX",
		"UI",
		"Music"
	};
	/// <summary>
	/// Only these buses are touched by FadeOutAllBuses and ResetAllBuses.
	/// </summary>
	public static string[] fadeBusNames = {
		"InGame",
		"Music"
	};
	
	//all UnwiseAudioSources currently playing a sound are stored here
	[NonSerialized]
	public List<UnwiseAudioSource> allSources = new List<UnwiseAudioSource>();
	
	//events can be registered in the scene, then called by name through the PostEvent(string eventName) methodsc
	[Header("Events resolvable by name via PostEvent(string)")]
	public List<AudioEvent> coreAudioEvents = new List<AudioEvent>();
	public List<AudioEvent> levelSpecificAudioEvents = new List<AudioEvent>();
	private Dictionary<string, AudioEvent> audioEventsByName;
	
	//ambient audio sets stash as many as you like, for easy access
	//coming from multiple scenes / sources
	//use the 'AmbientSceneCatalog' compoenent tp automatically register
	//an ambience set for an area of the map, or you can call the 
	//register/unregister methods manually
	private Dictionary<AmbientAudioSet, int> stashedAmbientAudioSets = new Dictionary<AmbientAudioSet, int>();
	public AmbientAudioSet currentAmbienceSet;
	List<float> currentAmbienceDelayLengths;
	List<float> currentAmbienceDelayPlayTimes;
	
	float cleanCheckTimer;
	
	///////////////
	///////////////
	///////////////
	///////////////
	
	public static Dictionary<string, float> mixerGroupsStartingVolume;
	//first float is target value in db.
	//the second float is how quickly we should move the current volume towards that target
	public static Dictionary<string, float[]> mixerGroupsTargetVolume;
	[NonSerialized]
	public bool isAdjustingVolumes;
	
	///////////////
	///////////////
	///////////////
	///////////////
	
	public void Awake(){
		instance = this;
		
		AudioListener.volume = 1;
		
		if(mainMixer==null){
			Debug.LogError($"[UnwiseAudio] UnwiseAudioManager has no mixer assigned.");
		}else if(mixerGroupsStartingVolume==null){
			mixerGroupsStartingVolume = new Dictionary<string, float>();
			mixerGroupsTargetVolume = new Dictionary<string, float[]>();
			for(int i = 0; i<mixerNames.Length; i++){
				float startingVolume = 1;
				mainMixer.GetFloat($"{mixerNames[i]}_Volume", out startingVolume);
				mixerGroupsStartingVolume[mixerNames[i]] = startingVolume;
				// Entry 0 is the target in dB and entry 1 is the fade rate in dB per second.
				mixerGroupsTargetVolume[mixerNames[i]] = new float[] {
					startingVolume,
					100
				};
			}
		}
		
		allSources = new List<UnwiseAudioSource>();
		audioEventsByName = new Dictionary<string, AudioEvent>();
		for(int i = 0; i<coreAudioEvents.Count; i++){
			audioEventsByName[coreAudioEvents[i].name] = coreAudioEvents[i];
		}
		for(int i = 0; i<levelSpecificAudioEvents.Count; i++){
			// Level events are added after core events, so a level event with the same name
			// replaces the core one.
			audioEventsByName[levelSpecificAudioEvents[i].name] = levelSpecificAudioEvents[i];
		}
	}
	void Start(){
		//on start, initialize mixer bus volumes to defaults
		//and play the default ambient / music tracks if there are any
		if(mainMixer!=null){
			GameOptions.ApplyAudio();
			ResetAllBuses(0.5f);
		}
		if(defaultAmbientSet!=null){
			PlayAmbientAudioSet(defaultAmbientSet);
		}
		if(defaultMusic!=null && musicManager!=null){
			musicManager.PlayMusic(defaultMusic);
		}
	}
	
	public void Update(){
		//main loop for ambience
		PlayAmbienceOneOffs();
		
		// Pruning runs at most once per 10s of scaled time.
		if(Time.time-cleanCheckTimer>10f){
			//prune any UnwiseAudioSources with no longer active audio sources
			cleanCheckTimer = Time.time;
			for(int i = 0; i<allSources.Count; i++){
				// CleanUp may Destroy the component, and its OnDestroy unregisters it. Destroy is
				// deferred to the end of the frame, so allSources does not change during this
				// loop.
				allSources[i].CleanUp();
			}
		}
	}
	void PlayAmbienceOneOffs(){
		if(currentAmbienceSet==null){
			return;
		}
		
		for(int i = 0; i<currentAmbienceSet.OneOffSets.Length; i++){
			// Each one-off keeps its own timer. When its delay has passed, it plays and draws a
			// new delay from its wait range.
			if(Time.time>currentAmbienceDelayLengths[i]+currentAmbienceDelayPlayTimes[i]){
				currentAmbienceDelayPlayTimes[i] = Time.time;
				currentAmbienceDelayLengths[i] = UnityEngine.Random.Range(
					currentAmbienceSet.OneOffSets[i].waitRange_lowEnd,
					currentAmbienceSet.OneOffSets[i].waitRange_highEnd
				);
				
				// A random direction is scaled into the distance range. If insideUnitSphere
				// returns the zero vector, the sound plays at the center.
				Vector3 pos = UnityEngine.Random.insideUnitSphere.normalized;
				pos *= UnityEngine.Random.Range(
					currentAmbienceSet.OneOffSets[i].distanceRange_lowEnd,
					currentAmbienceSet.OneOffSets[i].distanceRange_highEnd
				);
				
				Transform center = transform;
				if(Camera.main!=null){
					center = Camera.main.transform;
				}
				
				GameObject go = new GameObject("AmbienceOneOff");
				// The offset is in the listener's local space, so it rotates and scales with the
				// camera, or with this object when there is no main camera.
				go.transform.position = center.TransformPoint(pos);
				go.AddComponent<DestroyAfterTime>().time = 15;
				
				currentAmbienceSet.OneOffSets[i].playableAsset.Play(go, 0, 0);
			}
		}
	}
	
	public void RegisterUnwiseAudioSource(UnwiseAudioSource source){
		if(!allSources.Contains(source)){
			allSources.Add(source);
		}
	}
	
	public void UnregisterUnwiseAudioSource(UnwiseAudioSource source){
		if(allSources.Contains(source)){
			allSources.Remove(source);
		}
	}
	
	public void RegisterSceneAmbientCatalog(List<AmbientAudioSet> incomingSets){
		for(int i = 0; i<incomingSets.Count; i++){
			if(!stashedAmbientAudioSets.ContainsKey(incomingSets[i])){
				stashedAmbientAudioSets[incomingSets[i]] = 1;
			}else{
				stashedAmbientAudioSets[incomingSets[i]]++;
			}
		}
	}
	
	public void UnregisterSceneAmbientCatalog(List<AmbientAudioSet> outgoingSets){
		for(int i = 0; i<outgoingSets.Count; i++){
			if(stashedAmbientAudioSets.ContainsKey(outgoingSets[i])){
				stashedAmbientAudioSets[outgoingSets[i]]--;
				if(stashedAmbientAudioSets[outgoingSets[i]]<=0){
					stashedAmbientAudioSets.Remove(outgoingSets[i]);
				}
			}
		}
	}
	
	/// <summary>
	/// Base-layer name of the ambient set that is playing. It doubles as the key into the host's
	/// managedAudioSources.
	/// </summary>
	static string currentAmbientSetName;
	
	/// <summary>
	/// Static entry points go through instance, so they require a manager to have awakened.
	/// </summary>
	public static void PlayAmbientAudioSetByName(string name){
		foreach(KeyValuePair<AmbientAudioSet, int> pair in instance.stashedAmbientAudioSets){
			if(pair.Key.name==name){
				PlayAmbientAudioSet(pair.Key);
				return;
			}
		}
	}
	
	public static void PlayAmbientAudioSet(AmbientAudioSet newSet){
		UnwiseAudioSource uSource = instance.GetComponent<UnwiseAudioSource>();
		
		//only stop the LAST ambient set, which we track by name
		if(uSource!=null && currentAmbientSetName!=null && uSource.managedAudioSources.ContainsKey(currentAmbientSetName)){
			// The old layer fades out over the new set's fadeTime while the new layer fades in,
			// which gives a crossfade.
			uSource.Stop(currentAmbientSetName, 0, newSet.fadeTime);
		}
		newSet.baseLayer.Play(instance.gameObject, 0, newSet.fadeTime);
		currentAmbientSetName = newSet.baseLayer.name;
		
		//done, clear out all ambience cooldowns
		instance.currentAmbienceSet = newSet;
		instance.currentAmbienceDelayLengths = new List<float>();
		instance.currentAmbienceDelayPlayTimes = new List<float>();
		for(int i = 0; i<newSet.OneOffSets.Length; i++){
			// The first delays are drawn from 0 up to the high end. This spreads the one-offs out,
			// and the first ones can fire sooner than the low end.
			instance.currentAmbienceDelayLengths.Add(UnityEngine.Random.Range(0, newSet.OneOffSets[i].waitRange_highEnd));
			instance.currentAmbienceDelayPlayTimes.Add(Time.time);
		}
	}
	
	//quick redirects of "PlayAudioEvent" methods
	//DO NOT chain two same-named methods together
	//this doesn't inherit the defaults
	public static void PostEvent(string eventName){
		PostEvent(eventName, instance.gameObject);
	}
	public static void PostEvent(string eventName, GameObject targetGameObject){
		// Unknown event names are ignored silently.
		AudioEvent audioEvent = LoadAudioEvent(eventName);
		if(audioEvent!=null){
			audioEvent.Execute(targetGameObject);
		}
	}
	public static void PostEvent(AudioEvent ev, GameObject targetGameObject){
		// Uses Unity's object truthiness, so a destroyed event counts as missing.
		if(ev){
			ev.Execute(targetGameObject);
		}
	}
	
	public static void StopAll(GameObject g){
		UnwiseAudioSource source = g.GetComponent<UnwiseAudioSource>();
		if(source!=null){
			source.StopAll();
		}
	}
	
	//NOTE -- state management currently does nothing
	//im including it though bc i did need it in a past game.
	//its got nothin to do w it tho
	public static void SetState(string stateType, string stateName, GameObject targetObject){
		UnwiseAudioSource targetAudioSource = targetObject.GetComponent<UnwiseAudioSource>();
		if(targetAudioSource==null){
			targetAudioSource = targetObject.AddComponent<UnwiseAudioSource>();
		}
		targetAudioSource.SetState(stateType, stateName);
	}
	///////////////
	///////////////
	///////////////
	///////////////
	
	public static void SetBusVolume(string mixerName, float newVolume, float delay, float fadeTime){
		if(delay==0 && fadeTime==0){
			// Setting the target as well stops a running AdjustVolumes from pulling the bus back
			// to an old target.
			instance.mainMixer.SetFloat(mixerName+"_Volume", newVolume);
			//when we jump one of them, we start the loop and it gets overriden. that makes sense actually
			//we should clear that (old) target
			if(mixerGroupsTargetVolume!=null && mixerGroupsTargetVolume.ContainsKey(mixerName)){
				mixerGroupsTargetVolume[mixerName][0] = newVolume;
			}
		}else{
			if(delay!=0){
				// The delay path also carries the fade. After waiting, the coroutine calls back
				// here with delay 0.
				instance.StartCoroutine(instance.SetBusVolumeAfterDelay(mixerName, newVolume, delay, fadeTime));
				return;
			}
			if(fadeTime!=0){
				float currentVolume = 1;
				instance.mainMixer.GetFloat(mixerName+"_Volume", out currentVolume);
				float diff = Mathf.Abs(currentVolume-newVolume);
				// The rate covers the whole distance in fadeTime. For example, 0 dB to -80 dB over
				// 2s gives 40 dB/s.
				mixerGroupsTargetVolume[mixerName] = new float[] {
					newVolume,
					(1/fadeTime)*diff
				};
				
				// Only one AdjustVolumes runs. It reads the shared targets every frame, so new
				// targets are picked up.
				if(!instance.isAdjustingVolumes){
					instance.StartCoroutine(instance.AdjustVolumes());
				}
			}
		}
	}
	
	public static void ResetBusVolume(string mixerName, float delay, float fadeTime){
		// mixerName must be one of mixerNames, or this lookup throws.
		float originalVolume = mixerGroupsStartingVolume[mixerName];
		SetBusVolume(mixerName, originalVolume, delay, fadeTime);
	}

	//sets a bus volume chosen by the player and makes it the volume that resets return to
	public static void SetUserBusVolume(string mixerName, float newVolumeDb){
		// The bus is set immediately first, and then recorded as the volume that later resets
		// return to.
		SetBusVolume(mixerName, newVolumeDb, 0, 0);
		if(mixerGroupsStartingVolume!=null && mixerGroupsStartingVolume.ContainsKey(mixerName)){
			mixerGroupsStartingVolume[mixerName] = newVolumeDb;
		}
	}
	
	/// <summary>
	/// -80 dB is the default fade floor.
	/// </summary>
	public static void FadeOutAllBuses(float fadeTime, float delay = 0, float targetDb = -80){
		for(int i = 0; i<fadeBusNames.Length; i++){
			SetBusVolume(fadeBusNames[i], targetDb, delay, fadeTime);
		}
		
	}
	
	//to call before loading an extreme scene, which might slow down gameplay
	public static void ResetAllBuses(float fadeTime, float delay = 0){
		for(int i = 0; i<fadeBusNames.Length; i++){
			ResetBusVolume(fadeBusNames[i], delay, fadeTime);
		}
	}
	
	public IEnumerator SetBusVolumeAfterDelay(string mixerName, float newVolume, float delay, float fadeTime){
		// Realtime wait, so delays still elapse when timeScale is 0.
		yield return new WaitForSecondsRealtime(delay);
		if(fadeTime==0){
			mainMixer.SetFloat(mixerName+"_Volume", newVolume);
		}else{
			SetBusVolume(mixerName, newVolume, 0, fadeTime);
		}
	}
	
	public IEnumerator AdjustVolumes(){
		isAdjustingVolumes = true;
		bool everythingsUpdatedSir = false;
		while(!everythingsUpdatedSir){
			everythingsUpdatedSir = true;
			
			// Every bus in the dictionary is driven, not only fadeBusNames. There is no yield
			// inside this foreach, so SetBusVolume replacing entries between frames does not break
			// the enumeration.
			foreach(KeyValuePair<string, float[]> pair in mixerGroupsTargetVolume){
				float currentVolume = 1;
				mainMixer.GetFloat(pair.Key+"_Volume", out currentVolume);
				float[] targetFloats = mixerGroupsTargetVolume[pair.Key];
				
				// Unscaled time keeps bus fades moving while the game is paused.
				currentVolume = Mathf.MoveTowards(currentVolume, targetFloats[0], targetFloats[1]*Time.unscaledDeltaTime);
				mainMixer.SetFloat(pair.Key+"_Volume", currentVolume);
				
				// Exact comparison works because MoveTowards returns the target itself once it is
				// within one step.
				if(currentVolume!=targetFloats[0]){
					everythingsUpdatedSir = false;
				}
			}
			
			yield return null;
		}
		isAdjustingVolumes = false;
	}
	
	///////////////
	///////////////
	///////////////
	///////////////
	
	//i adapted these from my last game, to deal with its horrifically design multiplayer shim to singleplayer
	//will not need these, i hope
	//destroys the host of an Unwise Audio Source (not the audio source itself)
	//if any of the managed audio sources are playing a NON loopable sound
	//the clip will be played to completion.
	//i know i could set the AudioSources themselves to do this on the cleanup pass
	//BUT i need them to be accesible when processed for audio adjustments
	public static void DestroyHostPreservingOneShots(GameObject host){
		if(host == null)
			return;
		
		UnwiseAudioSource uSource = host.GetComponent<UnwiseAudioSource>();
		if(uSource != null && uSource.managedAudioSources != null){
			foreach(KeyValuePair<string, AudioSource> pair in uSource.managedAudioSources){
				AudioSource src = pair.Value;
				if(src == null)
					continue;
				if(!src.isPlaying)
					continue;
				
				// Looping sources die with their host. One-shots don't.
				if(src.loop){
					src.Stop();
				}else{
					HandOffOneShot(src, host.transform.position);
				}
			}
		}
		
		// Hand-offs happen before this, and the copies do not belong to the host, so they outlive
		// it.
		Destroy(host);
	}
	
	//couldnt simply ununse the current audiosource and move it over
	static void HandOffOneShot(AudioSource src, Vector3 worldPos){
		
		if(src.clip == null)
			return;
		
		// Build a transient GameObject to host the audio off-Unwise
		GameObject audRunner = new GameObject("DetachedAudio_" + src.clip.name);
		audRunner.transform.position = worldPos;
		
		AudioSource mirror = audRunner.AddComponent<AudioSource>();
		mirror.clip = src.clip;
		mirror.volume = src.volume;
		mirror.pitch = src.pitch;
		mirror.outputAudioMixerGroup = src.outputAudioMixerGroup;
		
		// 3D settings copy
		mirror.spatialBlend = src.spatialBlend;
		mirror.spatialize = src.spatialize;
		mirror.reverbZoneMix = src.reverbZoneMix;
		mirror.dopplerLevel = src.dopplerLevel;
		mirror.spread = src.spread;
		mirror.rolloffMode = src.rolloffMode;
		mirror.minDistance = src.minDistance;
		mirror.maxDistance = src.maxDistance;
		mirror.priority = src.priority;
		if(src.rolloffMode == AudioRolloffMode.Custom){
			mirror.SetCustomCurve(
				AudioSourceCurveType.CustomRolloff,
				src.GetCustomCurve(AudioSourceCurveType.CustomRolloff)
			);
		}
		
		// Play from the same point the original was at.
		mirror.time = src.time;
		
		mirror.Play();
		
		// Self-destroy after the rest of the clip + 0.5s buffer.
		float pitchAdjustedLength = (src.clip.length-src.time)/Mathf.Max(0.01f,src.pitch)+.5f;
		audRunner.AddComponent<DestroyAfterTime>().time = pitchAdjustedLength;
	}
	
	///////////////
	///////////////
	///////////////
	///////////////

	//builds a dictionary at startup for better performance
	//still handles errors gracefully, bc i live for it
	public static AudioEvent LoadAudioEvent(string eventName){
		if(instance==null){
			return null;
		}
		// Requires Awake to have built the dictionary. A null eventName throws from ContainsKey.
		if (instance.audioEventsByName.ContainsKey(eventName)) {
			return instance.audioEventsByName[eventName];
		}
		return null;
	}
}
