using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Menu audio: a move sound as gamepad focus lands on a control and a press sound when one is used.
// Both are audio events the scene's UnwiseAudioManager may register; without them menus stay silent.
public static class MenuSounds
{
    const string MoveEvent = "UI_Move";
    const string PressEvent = "UI_Press";

    // Safe to call again on a control that already has its sounds (menus relink on every rebuild).
    public static void Attach(Selectable control)
    {
        if (control == null || control.GetComponent<Hook>() != null)
        {
            return;
        }
        control.gameObject.AddComponent<Hook>();
    }

    static void PlayMove() => Post(MoveEvent);

    public static void PlayPress() => Post(PressEvent);

    static void Post(string eventName)
    {
        if (UnwiseAudioManager.instance != null)
        {
            UnwiseAudioManager.PostEvent(eventName);
        }
    }

    class Hook : MonoBehaviour, ISelectHandler, ISubmitHandler, IPointerClickHandler
    {
        // Mouse users get no selection moves, only presses.
        public void OnSelect(BaseEventData eventData)
        {
            if (GameInputs.IsUsingGamepad)
            {
                PlayMove();
            }
        }

        public void OnSubmit(BaseEventData eventData) => PlayPress();

        public void OnPointerClick(PointerEventData eventData) => PlayPress();
    }
}
