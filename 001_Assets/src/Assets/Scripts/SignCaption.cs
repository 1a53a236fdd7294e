using UnityEngine;

/// <summary>
/// A caption giving what a sign says in the player's language, shown when the player is close
/// enough and the language is not English. A DoorSign on the same object switches it to its
/// other reading once turned.
/// </summary>
public class SignCaption : MonoBehaviour
{
    [Tooltip("GameText key for what the sign says.")]
    public string textKey = "sign.petalAndStem";

    [Tooltip("Key for the other face, shown once the DoorSign on this object has been turned. " +
             "Leave empty for a sign with one reading.")]
    public string spunTextKey = "";

    [Tooltip("How close the player has to be, in metres, for the caption to show.")]
    public float readDistance = 3f;

    private DoorSign doorSign;

    /// <summary>
    /// Null for a sign with no DoorSign, which always shows textKey.
    /// </summary>
    void Awake() => doorSign = GetComponent<DoorSign>();

    /// <summary>
    /// With spunTextKey empty, a turned sign keeps its first reading.
    /// </summary>
    public string CurrentKey =>
        doorSign != null && doorSign.Spun && !string.IsNullOrEmpty(spunTextKey)
            ? spunTextKey : textKey;

    /// The caption, or null when the sign is out of reach, the game is in English, or the
    /// translation is the same as the English.
    public string CaptionText(float distance)
    {
        if (distance > readDistance || string.IsNullOrEmpty(CurrentKey)) return null;
        // An exact match on the lowercase name. Any other spelling would show captions in English.
        if (GameLanguage.Current == "english") return null;
        string text = GameText.Get(CurrentKey);
        // A key with no translation matches the English and shows nothing.
        return text == GameText.English(CurrentKey) ? null : text;
    }
}
