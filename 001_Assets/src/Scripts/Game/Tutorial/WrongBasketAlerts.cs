// Whether to show the alerts that tell the player their flower is in the wrong basket.
// By default they are left out once the player has taken a flower out of the wrong basket.
public static class WrongBasketAlerts
{
    /// <summary>
    /// Stored as the string "1"; any other value, or none, reads as not learned.
    /// </summary>
    const string LearnedKey = "tutor.wrongBasketRemoved";

    // Saved per slot.
    public static bool Learned =>
        SaveManager.currentSlot != null
        && SaveManager.currentSlot.customKeys.TryGetValue(LearnedKey, out string yes)
        && yes == "1";

    public static bool Full
    {
        get
        {
            // 0 and any other unlisted value fall to the default: shown until learned.
            switch (GameOptions.WrongBasketAlerts)
            {
                case 1: return true;    // always
                case 2: return false;   // never
                default: return !Learned;   // until learned
            }
        }
    }

    // A flower was carried out of the wrong basket - written the first time only, so
    // a slot that's already Learned isn't touched again.
    public static void MarkWrongFlowerRemoved()
    {
        // Without a current slot nothing is recorded, so Learned stays false.
        if (Learned)
            return;
        if (SaveManager.currentSlot != null)
            SaveManager.currentSlot.customKeys[LearnedKey] = "1";
    }

    // Clear this slot's flag.
    public static void Forget()
    {
        // Does nothing when there is no current slot.
        SaveManager.currentSlot?.customKeys.Remove(LearnedKey);
    }
}
