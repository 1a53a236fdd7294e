using UnityEngine;
using UnityEngine.UI;

/// Holds the front end's wiring and dressing.
///
/// The buttons are laid out in a Unity Vertical Layout Group so the gap between
/// them comes out the same whatever is shown. A layout group only positions a
/// child that is on, so switching a button off closes its gap up on its own.
///
/// On Awake the title artwork, when set, replaces the title text, and the scrim
/// shows only when there is a background image for it to soften.
public class FrontEndLayout : MonoBehaviour
{
    [Header("Wiring")]
    public Canvas canvas;

    [Tooltip("Hidden while the load or options panel is open.")]
    public GameObject mainGroup;

    [Tooltip("Holds the buttons. Its VerticalLayoutGroup spaces them and closes " +
             "the gap when one is switched off.")]
    public RectTransform buttonColumn;

    [Header("Buttons")]
    [Tooltip("Hidden when there is no save to continue from.")]
    public Button continueButton;
    public Button newGameButton;

    [Tooltip("Hidden when there are no saves to load.")]
    public Button loadButton;
    public Button optionsButton;
    public Button quitButton;

    [Header("Dressing")]
    public Image background;

    [Tooltip("Softens the side the menu sits on so text reads over busy art. " +
             "Hidden automatically when there is no background image.")]
    public Image scrim;

    [Tooltip("Optional title artwork. When set it replaces the title text.")]
    public Image logo;
    public Text titleText;
    public Text versionText;

    private void Awake()
    {
        ApplyLogo();

        // Read once at Awake; a background sprite set later does not bring the scrim back.
        if (scrim != null)
        {
            scrim.enabled = background != null && background.sprite != null;
        }
    }

    private void ApplyLogo()
    {
        // An Image with no sprite draws as a flat block, so the logo shows only when it has
        // artwork. Otherwise the title text stands in, and exactly one of the two is ever on.
        bool hasLogo = logo != null && logo.sprite != null;

        if (logo != null) logo.enabled = hasLogo;
        if (titleText != null) titleText.enabled = !hasLogo;
    }
}
