using UnityEngine;

/// <summary>
/// The gloves in the lock box: picking them up raises the carry limit and unlocks an
/// achievement.
/// </summary>
public class GlovesItem : Interactable
{
    public AudioEvent pickupAudioEvent;

    [Tooltip("Shown big in the centre of the screen when the gloves go on. {0} is the new carry " +
             "capacity.")]
    public string pickupMessage = "gloves.on";

    /// <summary>
    /// Also runs when the lock box switches its contents on, so gloves already taken hide again.
    /// </summary>
    void OnEnable() { RefreshFromProgress(); }

    public override void RefreshFromProgress()
    {
        if (GameProgress.HasGloves) gameObject.SetActive(false);
    }

    public override void Interact(PlayerCarry player)
    {
        // Set before the toast reads CarryCapacity.
        GameProgress.HasGloves = true;
        Achievements.Unlock("ACH_GLOVES");
        PlayOnPlayer(pickupAudioEvent, player);
        //Show the new carry capacity.
        if (HudController.Instance != null && player != null)
            HudController.Instance.ShowToast(GameText.Get(pickupMessage, player.CarryCapacity), 4f);
        gameObject.SetActive(false);
    }
}
