using System.Collections;
using UnityEngine;

// A few lines on how the shop works, shown once per save slot: on its first visit, as soon as
// the arrival and any intro have handed the controls to the player.
public class FirstVisitHints : MonoBehaviour
{
    const string ShownKey = "hints.firstVisitShown";

    [Tooltip("GameText keys of the hints, shown one after another.")]
    public string[] hintKeys = { "hint.sortFlowers", "hint.pickUp", "hint.progress" };
    public float hintSeconds = 4f;
    [Tooltip("Seconds between one hint going and the next coming.")]
    public float gapSeconds = 0.6f;

    IEnumerator Start()
    {
        SaveSlot slot = SaveManager.currentSlot;
        if (slot == null || slot.customKeys.ContainsKey(ShownKey))
        {
            yield break;
        }

        foreach (string key in hintKeys)
        {
            // Each one waits for free controls, so none is lost behind a note, a menu or the intro.
            while (!ControlsFree())
            {
                yield return null;
            }
            // Remembered from the first one shown; a slot left mid-way does not start them over.
            slot.customKeys[ShownKey] = "1";
            HudController.Instance?.ShowToast(GameText.Get(key), hintSeconds);
            yield return new WaitForSeconds(hintSeconds + gapSeconds);
        }
    }

    static bool ControlsFree()
    {
        GameFlow flow = GameFlow.instance;
        return flow != null && !flow.ControlsLocked && !flow.IsPaused
            && Cursor.lockState == CursorLockMode.Locked;
    }
}
