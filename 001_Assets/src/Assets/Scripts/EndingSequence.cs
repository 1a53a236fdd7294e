using System.Collections;
using UnityEngine;

/// <summary>
/// The end of the game: once every basket holds its own species the door sign can be turned,
/// and turning it opens the shop. The game is marked finished and saved as the sign spins, and
/// the closing line shows once it has settled.
/// </summary>
public class EndingSequence : MonoBehaviour
{
    public static EndingSequence Instance { get; private set; }

    [Tooltip("GameText key of the line shown once the shop is open.")]
    public string endingLineKey = "ending.shopOpen";
    public float endingLineSeconds = 6f;
    [Tooltip("Seconds between checks of the baskets. The sign waits at most this long to become ready.")]
    public float recheckSeconds = 0.5f;

    /// The sign can be turned: every basket is correctly filled and the shop is not yet open.
    public bool SignReady => !GameProgress.Finished && FlowerProgress.AllBasketsFilled;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void Update()
    {
        if (!GameProgress.Finished)
        {
            FlowerProgress.Refresh(recheckSeconds);
        }
    }

    public void OpenTheShop(DoorSign sign)
    {
        if (!SignReady)
        {
            return;
        }
        StartCoroutine(OpenRoutine(sign));
    }

    IEnumerator OpenRoutine(DoorSign sign)
    {
        sign.Spin();
        GameProgress.Finished = true;
        Achievements.Unlock("ACH_SHOP_OPEN");
        Debug.Log("The shop is open.");
        SaveNow();

        yield return new WaitForSeconds(sign.TotalDuration);
        HudController.Instance?.ShowToast(GameText.Get(endingLineKey), endingLineSeconds);
    }

    // The same path as GameFlow's saves: nothing while saving is suspended or storage is not up,
    // the saved toast on success, the failure panel otherwise.
    void SaveNow()
    {
        GameFlow flow = GameFlow.instance;
        if ((flow != null && flow.SavingSuspended) || !SaveManager.StorageReady)
        {
            return;
        }
        StartCoroutine(SaveManager.SaveAsync(success =>
        {
            if (this == null)
            {
                return;
            }
            if (success)
            {
                HudController.Instance?.ShowSavedToast();
            }
            else if (flow != null)
            {
                flow.ShowSaveFailure();
            }
        }));
    }

    /// A loaded finished game: the shop is already open, so every door sign shows its open face.
    public void RefreshFromProgress()
    {
        foreach (DoorSign sign in FindObjectsByType<DoorSign>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            sign.RefreshFromProgress();
        }
    }
}
