// Remembers, per save slot, which actions the player has already used, so the HUD stops
// teaching them. Kept in the slot's custom keys like WrongBasketAlerts' flag.
public static class PromptTutor
{
    const string KeyPrefix = "tutor.used.";

    public static void Used(HudAction action)
    {
        if (SaveManager.currentSlot == null || HasUsed(action))
        {
            return;
        }
        SaveManager.currentSlot.customKeys[KeyPrefix + action] = "1";
    }

    public static bool HasUsed(HudAction action)
    {
        return SaveManager.currentSlot != null
            && SaveManager.currentSlot.customKeys.TryGetValue(KeyPrefix + action, out string used)
            && used == "1";
    }
}
