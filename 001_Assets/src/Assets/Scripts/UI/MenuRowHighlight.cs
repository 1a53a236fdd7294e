using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Lifts a settings row while its control has gamepad focus or the pointer is over it: the wash behind
// the row and the marker show, the label and accents warm, and the row grows a touch.
public class MenuRowHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    static readonly Color LitColor = new Color(1f, 0.94f, 0.72f);
    static readonly Color RestLabelColor = new Color(0.85f, 0.82f, 0.76f);
    const float LiftScale = 1.03f;

    public Text label;
    public Transform row;
    public Image backing;
    public Text marker;
    public Graphic[] accents;

    Color[] accentRestColors;
    bool hovered;
    bool lit;

    public void ApplyRestState()
    {
        if (accentRestColors == null && accents != null)
        {
            accentRestColors = new Color[accents.Length];
            for (int i = 0; i < accents.Length; i++)
            {
                accentRestColors[i] = accents[i] != null ? accents[i].color : Color.white;
            }
        }
        Show(false);
    }

    public void OnPointerEnter(PointerEventData eventData) => hovered = true;

    public void OnPointerExit(PointerEventData eventData) => hovered = false;

    void OnDisable()
    {
        hovered = false;
        Show(false);
    }

    void Update()
    {
        bool selected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
        if (selected || hovered)
        {
            if (!lit) Show(true);
        }
        else if (lit)
        {
            Show(false);
        }
    }

    void Show(bool on)
    {
        lit = on;
        if (backing != null) backing.enabled = on;
        if (marker != null) marker.enabled = on;
        if (label != null) label.color = on ? LitColor : RestLabelColor;
        if (row != null) row.localScale = Vector3.one * (on ? LiftScale : 1f);
        if (accents == null || accentRestColors == null) return;
        for (int i = 0; i < accents.Length; i++)
        {
            if (accents[i] == null) continue;
            // Keep each accent's own transparency; only its tint warms.
            Color tint = on ? LitColor : accentRestColors[i];
            tint.a = accentRestColors[i].a;
            accents[i].color = tint;
        }
    }
}
