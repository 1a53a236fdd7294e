// The story so far: what the player has found, opened and read. Saved per slot in the slot's
// customKeys, so each game keeps its own. With no slot selected everything reads false and
// nothing is kept.
public static class GameProgress
{
    const string KeyPrefix = "progress.";

    public static bool HasKey { get => Get("hasKey"); set => Set("hasKey", value); }
    public static bool HasGloves { get => Get("hasGloves"); set => Set("hasGloves", value); }
    public static bool LockBoxOpen { get => Get("lockBoxOpen"); set => Set("lockBoxOpen", value); }
    public static bool TagsPlaced { get => Get("tagsPlaced"); set => Set("tagsPlaced", value); }
    public static bool TagsViewed { get => Get("tagsViewed"); set => Set("tagsViewed", value); }
    public static bool MapViewed { get => Get("mapViewed"); set => Set("mapViewed", value); }
    // The shop has been opened: the game is done.
    public static bool Finished { get => Get("finished"); set => Set("finished", value); }

    public static bool NoteRead(string noteId) => Get("noteRead." + noteId);

    public static void MarkNoteRead(string noteId)
    {
        Set("noteRead." + noteId, true);
    }

    static bool Get(string name)
    {
        return SaveManager.currentSlot != null
            && SaveManager.currentSlot.customKeys.TryGetValue(KeyPrefix + name, out string stored)
            && stored == "1";
    }

    static void Set(string name, bool value)
    {
        if (SaveManager.currentSlot == null)
        {
            return;
        }
        // Cleared flags are removed rather than kept as "0", so the slot only holds what happened.
        if (value)
        {
            SaveManager.currentSlot.customKeys[KeyPrefix + name] = "1";
        }
        else
        {
            SaveManager.currentSlot.customKeys.Remove(KeyPrefix + name);
        }
    }
}
