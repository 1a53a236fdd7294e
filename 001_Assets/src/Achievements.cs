using System;
using System.IO;
using UnityEngine;

// Milestones the player has earned, each once, kept in a ConsoleMilestoneState file under
// persistentDataPath. A file that no longer reads is kept aside as .damaged by
// ConsoleSavePayload rather than lost, and a fresh one started.
public static class Achievements
{
    const string Folder = "milestones";
    const string FileName = "milestones.json";
    // The milestone folder's own allowance; the file itself is a few hundred bytes.
    const long MaxBytes = 256 * 1024;

    public static void Unlock(string id)
    {
        string root = Path.Combine(Application.persistentDataPath, Folder);
        string file = Path.Combine(root, FileName);

        ConsoleMilestoneState state = new ConsoleMilestoneState();
        bool damaged = false;
        if (File.Exists(file))
        {
            try
            {
                state = ConsoleMilestoneState.Parse(File.ReadAllText(file));
            }
            catch (Exception e)
            {
                Debug.LogWarning("Achievements: " + file + " could not be read (" + e.Message + "); it is kept aside.");
                damaged = true;
            }
        }

        if (!state.Earn(id))
        {
            return;
        }
        Debug.Log("Achievement unlocked: " + id);

        if (SaveManager.PerformanceTestWithoutSaving)
        {
            return;
        }
        try
        {
            Directory.CreateDirectory(root);
            ConsoleSavePayload.Write(root, FileName, JsonUtility.ToJson(state, true), damaged, MaxBytes);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Debug.LogWarning("Achievements: could not record " + id + ": " + e.Message);
        }
    }
}
