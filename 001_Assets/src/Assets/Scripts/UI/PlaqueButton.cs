using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The plaque art swaps to its lit sprite on highlight; this swaps the label's colour with it so the
// text stays readable on both.
public class PlaqueButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Text label;
    public Color normalTextColor = Color.white;
    public Color highlightedTextColor = Color.black;

    bool hovered;

    public void OnPointerEnter(PointerEventData eventData) => hovered = true;

    public void OnPointerExit(PointerEventData eventData) => hovered = false;

    void OnDisable()
    {
        hovered = false;
        if (label != null) label.color = normalTextColor;
    }

    void Update()
    {
        if (label == null) return;
        bool selected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
        label.color = selected || hovered ? highlightedTextColor : normalTextColor;
    }
}
