// Stand-in for Unity: the Steamworks sample's SteamManager; there is no Steam client here.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}
