using UnityEngine;

// A base layer plus intermittent one-off sounds that make up an ambience.
[CreateAssetMenu(fileName = "New Ambient Audio Set", menuName = "Unwise/Ambient Audio Set")]
public class AmbientAudioSet : ScriptableObject
{
    public UnwisePlayableAsset baseLayer;
    public IntermittentOneOffSet[] OneOffSets;
    public float fadeTime = 1f;

    /// <summary>
    /// Serializable so each entry is saved and edited inline inside the asset.
    /// </summary>
    [System.Serializable]
    public struct IntermittentOneOffSet
    {
        public UnwisePlayableAsset playableAsset;
        public float waitRange_lowEnd;
        public float waitRange_highEnd;
        public float distanceRange_lowEnd;
        public float distanceRange_highEnd;
    }
}
