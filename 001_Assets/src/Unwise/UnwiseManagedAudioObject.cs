/*
 * Empty marker component that UnwiseAudioSource adds to each child audio object it creates.
 */
using UnityEngine;

public class UnwiseManagedAudioObject : MonoBehaviour
{
    
}
