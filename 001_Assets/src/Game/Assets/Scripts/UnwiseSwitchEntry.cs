/*
 * Pairs a state name with the sound played for that state.
 */
using UnityEngine;

[System.Serializable]
public class UnwiseSwitchEntry
{
	public string stateName;
	
	public UnwisePlayableAsset asset;
}
