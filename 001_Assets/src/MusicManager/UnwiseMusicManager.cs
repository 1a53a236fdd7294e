using System.Collections.Generic;
using UnityEngine;

//this class can be used to play a music track
//to use it, create a GO with this script on it

public class UnwiseMusicManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently awakened manager becomes the instance.
	/// </summary>
	public static UnwiseMusicManager instance;
	
	List<UnwiseMusicSourceSet> playingSourceSets = new List<UnwiseMusicSourceSet>();
	/// <summary>
	/// Reference counts per asset. An asset registered by two callers stays stashed until both have
	/// unregistered it.
	/// </summary>
	Dictionary<UnwiseMusicAsset, int> stashedMusicAssets = new Dictionary<UnwiseMusicAsset, int>();
	UnwiseMusicSourceSet currentSourceSet = null;
	
	void Awake(){
		instance = this;
	}
	
	//if you're playing a sound you don't want to cut off suddenly
	//do not immediately re-call this function with a new music asset
	public void PlayMusic(UnwiseMusicAsset asset){
		if(asset==null){
			return;
		}
		
		//if we're already playing this track, and not in the process of fading it out, do nothing
		for(int i = 0; i<playingSourceSets.Count; i++){
			UnwiseMusicSourceSet sourceSet = playingSourceSets[i];
			// A set of the same asset that is already fading out does not count, so a new set
			// starts beside it and both can be heard briefly.
			if(sourceSet.myAsset==asset && !sourceSet.IsFadingOut){
				return;
			}
		}
		
		// The previous track fades over 1s while the new one starts. It stays in playingSourceSets
		// until Update sees it IsDone.
		if(currentSourceSet!=null){
			currentSourceSet.FadeOut(1f);
		}
		
		currentSourceSet = new UnwiseMusicSourceSet();
		currentSourceSet.Play(asset, this.gameObject);
		playingSourceSets.Add(currentSourceSet);
	}
	
	//this is just a little quicker for quick code declaration
	public void PlayMusic(string musicAssetName){
		// Lookup uses the asset's object name, and the first match wins. An unregistered name
		// plays nothing and logs nothing.
		foreach(KeyValuePair<UnwiseMusicAsset, int> pair in stashedMusicAssets){
			if(pair.Key.name==musicAssetName){
				PlayMusic(pair.Key);
				return;
			}
		}
	}
	
	public void FadeOutMusic(){
		for(int i = 0; i<playingSourceSets.Count; i++){
			UnwiseMusicSourceSet sourceSet = playingSourceSets[i];
			if(sourceSet.myAsset!=null && !sourceSet.IsFadingOut){
				sourceSet.FadeOut(3f);
			}
		}
		// Cleared so the next PlayMusic starts fresh without fading a set that is already fading.
		currentSourceSet = null;
	}
	
	///////////////
	///////////////
	///////////////
	///////////////
	
	void Update(){
		for(int i = 0; i<playingSourceSets.Count; i++){
			UnwiseMusicSourceSet sourceSet = playingSourceSets[i];
			sourceSet.Tick(Time.deltaTime);
			if(sourceSet.IsDone){
				playingSourceSets.RemoveAt(i);
				// Step back so the element shifted into slot i is not skipped.
				i--;
			}
		}
	}
	
	///////////////
	///////////////
	///////////////
	///////////////
	
	public void RegisterMusic(List<UnwiseMusicAsset> assets){
		for(int i = 0; i<assets.Count; i++){
			if(!stashedMusicAssets.ContainsKey(assets[i])){
				stashedMusicAssets[assets[i]] = 1;
			}else{
				stashedMusicAssets[assets[i]]++;
			}
		}
	}
	
	public void UnregisterMusic(List<UnwiseMusicAsset> assets){
		for(int i = 0; i<assets.Count; i++){
			// Unregistering an asset that was never registered is ignored. An entry is removed as
			// soon as its count reaches 0.
			if(stashedMusicAssets.ContainsKey(assets[i])){
				stashedMusicAssets[assets[i]]--;
				if(stashedMusicAssets[assets[i]]<=0){
					stashedMusicAssets.Remove(assets[i]);
				}
			}
		}
	}
}
