/*
 * Persists game progress as one JSON file per numbered slot in a saves folder under the persistent
 * data path, with a backup kept on overwrite. SaveManager holds two copies: checkpointSlot, the
 * state last read from or written to disk, and currentSlot, the working copy gameplay edits.
 * Selecting a slot validates the file, falling back to its backup, and clones the checkpoint into
 * the working copy. Save stamps scene state into the working copy, writes a clone, and makes that
 * clone the checkpoint only after the write succeeds. InitializeStorage is meant to run before
 * scenes that read or write saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SaveManager
{
    // Single authority for whether this build writes, reads, or replaces save data.
    // Console performance-test builds must never affect an installed player's save path or checkpoint.
    public static bool PerformanceTestWithoutSaving => false;
    /// <summary>
    /// Built once at static initialization from the persistent data path; every slot and backup
    /// path is combined onto it.
    /// </summary>
    static string saveDir = Application.persistentDataPath + "/saves/";
    [Serializable]
    sealed class RequiredSaveFields
    {
        public int saveFormatVersion = -1;
        public int slotIndex = -1;
        public string gameSceneName;
    }
    public static SaveSlot currentSlot;
    /// <summary>
    /// Time.time when the current stretch of play began; reset on create, select and each save so
    /// every interval is added to the total once.
    /// </summary>
    static float sessionStartTime = 0f;
    const string LastSlotKey = "lastSelectedSlot";
    static SaveSlot checkpointSlot;
    public static event Action OnSaved;
    /// <summary>
    /// Stored total plus time since the last reset, e.g. 120 stored, session started at Time.time
    /// 30, now 45, gives 135.
    /// </summary>
    public static float CurrentPlayTimeSeconds
    {
        get
        {
            if (currentSlot == null) return 0f;
            return currentSlot.totalPlayTimeSeconds + (Time.time - sessionStartTime);
        }
    }
    public static bool IsSaving { get; private set; }
    // Must complete before LoadScene's async operation is allocated. On devices
    // with slow early storage the first Directory.CreateDirectory call can take
    // multiple frames, so the startup scene waits on this before loading.
    public static bool StorageReady { get; private set; }
    public static string StorageError { get; private set; }
    /// <summary>
    /// A coroutine whose work all happens in the first MoveNext; on failure it records the message
    /// and leaves StorageReady false so the caller can retry.
    /// </summary>
    public static IEnumerator InitializeStorage()
    {
        if (PerformanceTestWithoutSaving)
        {
            StorageReady = true;
            StorageError = null;
            Debug.Log("CONSOLE PERFORMANCE TEST: saving disabled; progress is lost on exit.");
            yield break;
        }
        try
        {
            // Throwing routes an empty data path into the same catch as real IO errors.
            if (string.IsNullOrWhiteSpace(Application.persistentDataPath)) throw new IOException("No supported save storage is available.");
            Directory.CreateDirectory(saveDir);
            StorageReady = true;
            StorageError = null;
        }
        catch (Exception e)
        {
            StorageReady = false;
            StorageError = e.Message;
        }
        yield break;
    }
    static string GetSlotPath(int slotIndex) => Path.Combine(saveDir, $"slot{slotIndex}.json");
    static string GetBackupPath(int slotIndex) => Path.Combine(saveDir, $"slot{slotIndex}.bak");
    /// <summary>
    /// Writes to a .tmp file first so a failed write leaves the slot file untouched; when a slot
    /// file exists File.Replace swaps the temp in and moves the old file to .bak, while a first
    /// save only moves, so no backup exists until the second save.
    /// </summary>
    static void WriteSlotFile(int slotIndex, string json)
    {
        Directory.CreateDirectory(saveDir);
        var path = GetSlotPath(slotIndex);
        var temp = path + ".tmp";
        File.WriteAllText(temp, json);
        if (File.Exists(path)) File.Replace(temp, path, GetBackupPath(slotIndex));
        else File.Move(temp, path);
    }
    /// <summary>
    /// Tries the primary file, then the backup; returns null when both are missing or fail
    /// validation.
    /// </summary>
    static SaveSlot ReadSlotFile(int slotIndex)
    {
        var slot = TryParseSlotFile(GetSlotPath(slotIndex), slotIndex);
        if (slot != null) return slot;
        slot = TryParseSlotFile(GetBackupPath(slotIndex), slotIndex);
        if (slot != null) Debug.LogWarning($"Save slot {slotIndex} could not be read from its primary file; loaded backup.");
        return slot;
    }
    static SaveSlot TryParseSlotFile(string path, int expectedIndex)
    {
        if (!File.Exists(path)) return null;
        try
        {
            var json = File.ReadAllText(path);
            var required = new RequiredSaveFields();
            JsonUtility.FromJsonOverwrite(json, required);
            // Accepts only format 1, the requested slot index and the FlowerShop scene, so a file
            // copied to another slot number is rejected.
            if (required.saveFormatVersion != 1 || required.slotIndex != expectedIndex || required.gameSceneName != "FlowerShop")
                throw new InvalidDataException("Missing or unsupported save identity/version.");
            var slot = JsonUtility.FromJson<SaveSlot>(json);
            // Key and value lists must match in length because ConfigureAfterLoad pairs them by
            // position.
            if (slot == null || slot.customKeyKeys == null || slot.customKeyValues == null || slot.customKeyKeys.Count != slot.customKeyValues.Count
                || slot.flowerRecords == null || slot.carriedFlowerIds == null)
                throw new InvalidDataException("Save contains incomplete progress data.");
            // Null keys are rejected since they cannot be dictionary keys.
            if (slot.customKeyKeys.Any(key => key == null) || slot.flowerRecords.Any(record => record == null))
                throw new InvalidDataException("Save contains invalid progress entries.");
            return slot;
        }
        catch (Exception e) { Debug.LogWarning("Failed to parse save file " + path + ": " + e.Message); return null; }
    }
    static bool SaveFileExists(string path) => !PerformanceTestWithoutSaving && File.Exists(path);
    /// <summary>
    /// True when either file is present, even if neither would pass validation.
    /// </summary>
    public static bool SlotExists(int slotIndex) => SaveFileExists(GetSlotPath(slotIndex)) || SaveFileExists(GetBackupPath(slotIndex));
    static IEnumerable<int> ExistingSlotIndexes()
    {
        if (PerformanceTestWithoutSaving || !Directory.Exists(saveDir)) return Enumerable.Empty<int>();
        // Distinct merges slot3.json and slot3.bak into one index 3; names that do not parse give
        // -1 and are dropped.
        return Directory.GetFiles(saveDir, "slot*.json").Concat(Directory.GetFiles(saveDir, "slot*.bak"))
            .Select(TryParseIndex).Where(index => index >= 0).Distinct();
    }
    public static bool AnySaveExists() => ExistingSlotIndexes().Any();
    /// <summary>
    /// Deep copy by JSON round trip so checkpoint and working copy share no lists;
    /// ConfigureAfterLoad then rebuilds the non-serialized dictionary.
    /// </summary>
    static SaveSlot Clone(SaveSlot source)
    {
        if (source == null) return null;
        var slot = JsonUtility.FromJson<SaveSlot>(JsonUtility.ToJson(source, true));
        slot.ConfigureAfterLoad();
        return slot;
    }
    static void SetWorkingFromCommitted()
    {
        currentSlot = Clone(checkpointSlot);
        // With no checkpoint, gameplay starts from an empty slot at the last selected index.
        if (currentSlot == null) currentSlot = new SaveSlot { slotIndex = GetLastSelectedSlot() };
    }
    public static int GetLastSelectedSlot() => PlayerPrefs.GetInt(LastSlotKey, 0);
    public static void DeleteSlot(int slotIndex)
    {
        var path = GetSlotPath(slotIndex);
        if (File.Exists(path)) { File.Delete(path); Debug.Log("Save file deleted: " + path); }
        var backup = GetBackupPath(slotIndex);
        if (File.Exists(backup)) File.Delete(backup);
    }
    public static List<SaveSummary> GetAllSummaries()
    {
        var list = new List<SaveSummary>();
        foreach (var idx in ExistingSlotIndexes())
        {
            // The timestamp comes from the primary file when present, otherwise from the backup.
            var path = SaveFileExists(GetSlotPath(idx)) ? GetSlotPath(idx) : GetBackupPath(idx);
            var slot = ReadSlotFile(idx);
            list.Add(new SaveSummary
            {
                index = idx,
                path = path,
                lastWrite = File.GetLastWriteTime(path),
                totalPlayTimeSeconds = slot != null ? slot.totalPlayTimeSeconds : 0f
            });
        }
        // Newest write first; equal times fall back to the lower index.
        return list.OrderByDescending(s => s.lastWrite).ThenBy(s => s.index).ToList();
    }
    /// <summary>
    /// "slot12.bak" becomes "slot12" and then 12; "slotA.json" gives -1.
    /// </summary>
    static int TryParseIndex(string path)
    {
        var fileName = Path.GetFileNameWithoutExtension(path);
        if (!fileName.StartsWith("slot", StringComparison.OrdinalIgnoreCase)) return -1;
        var numStr = fileName.Substring(4);
        if (int.TryParse(numStr, out var i)) return i;
        return -1;
    }
    public static int CreateNewSlotAndSelect()
    {
        // The new index is one above the highest on disk: slots 0 and 2 give 3, none gives 0.
        // Nothing is written until Save.
        int max = -1;
        foreach (var idx in ExistingSlotIndexes()) if (idx > max) max = idx;
        int next = max + 1;
        checkpointSlot = new SaveSlot { slotIndex = next };
        currentSlot = new SaveSlot { slotIndex = next };
        sessionStartTime = Time.time;
        PlayerPrefs.SetInt(LastSlotKey, next);
        PlayerPrefs.Save();
        return next;
    }
    public static bool SelectSlot(int slotIndex)
    {
        var loaded = ReadSlotFile(slotIndex);
        // On failure the working copy, checkpoint and last-selected preference are left as they
        // were.
        if (loaded == null) { Debug.LogWarning("The selected save and its backup could not be loaded. Stored data was retained."); return false; }
        checkpointSlot = loaded;
        checkpointSlot.ConfigureAfterLoad();
        SetWorkingFromCommitted();
        PlayerPrefs.SetInt(LastSlotKey, slotIndex);
        PlayerPrefs.Save();
        sessionStartTime = Time.time;
        return true;
    }
    public static bool Save()
    {
        if (PerformanceTestWithoutSaving)
        {
            if (currentSlot == null) return false;
            currentSlot.PrepForSaving();
            checkpointSlot = Clone(currentSlot);
            return true;
        }
        if (currentSlot == null) return false;
        // Elapsed time is folded into the working copy before cloning so the snapshot carries it.
        currentSlot.totalPlayTimeSeconds += Time.time - sessionStartTime;
        sessionStartTime = Time.time;
        currentSlot.PrepForSaving();
        var snapshot = Clone(currentSlot);
        var json = JsonUtility.ToJson(snapshot, true);
        // Only IO and access errors are caught and turned into false; the checkpoint stays on the
        // previous snapshot, though the working copy keeps the added play time. Any other
        // exception propagates.
        try { WriteSlotFile(snapshot.slotIndex, json); }
        catch (IOException e) { Debug.LogWarning("Save failed; the previous checkpoint is retained: " + e.Message); return false; }
        catch (UnauthorizedAccessException e) { Debug.LogWarning("Save access failed; the previous checkpoint is retained: " + e.Message); return false; }
        // Committed only after the file write returns, so the checkpoint always matches what is on
        // disk.
        checkpointSlot = snapshot;
        PlayerPrefs.SetInt(LastSlotKey, checkpointSlot.slotIndex);
        PlayerPrefs.Save();
        OnSaved?.Invoke();
        return true;
    }
    /// <summary>
    /// Waits for any save already flagged, then runs Save synchronously; completion runs in
    /// finally, receiving false if Save threw.
    /// </summary>
    public static IEnumerator SaveAsync(Action<bool> completion)
    {
        while (IsSaving) yield return null;
        IsSaving = true;
        var success = false;
        try { success = Save(); }
        finally { IsSaving = false; completion?.Invoke(success); }
    }
    public static void ReloadFromCheckpoint() => SetWorkingFromCommitted();
    // Existing public entry points intentionally have menu semantics: never advance a played slot.
    public static bool Load(int slotIndex) => SelectSlot(slotIndex);
}

[Serializable]
public class SaveSlot
{
    public int slotIndex;
    public int saveFormatVersion = 1;
    public string gameSceneName = "FlowerShop";
    public float totalPlayTimeSeconds;
    public bool hasSavedPlayerTransform;
    public Vector3 playerPosition;
    public Quaternion playerRotation = Quaternion.identity;
    public string currentAmbientSet = "";
    public string currentMusicSet = "";
    public List<FlowerRecord> flowerRecords = new List<FlowerRecord>();
    public List<string> carriedFlowerIds = new List<string>();
    [NonSerialized] public Dictionary<string, string> customKeys = new Dictionary<string, string>();
    public List<string> customKeyKeys = new List<string>();
    public List<string> customKeyValues = new List<string>();
    /// <summary>
    /// Flattens the dictionary into parallel lists because JsonUtility skips it; the player
    /// transform and scene name update only when a FirstPersonController is found, otherwise
    /// earlier values are kept.
    /// </summary>
    public void PrepForSaving()
    {
        customKeyKeys.Clear();
        customKeyValues.Clear();
        foreach (var kv in customKeys) { customKeyKeys.Add(kv.Key); customKeyValues.Add(kv.Value); }
        var p = UnityEngine.Object.FindFirstObjectByType<FirstPersonController>();
        if (p != null)
        {
            hasSavedPlayerTransform = true;
            playerPosition = p.transform.position;
            playerRotation = p.transform.rotation;
            gameSceneName = SceneManager.GetActiveScene().name;
        }
        // Flower state is captured only while a FlowerSaveSystem instance exists; otherwise the
        // lists from the last load remain.
        if (FlowerSaveSystem.instance != null) FlowerSaveSystem.instance.CaptureInto(this);
    }
    public void ConfigureAfterLoad()
    {
        customKeys = new Dictionary<string, string>();
        // Min guards unequal list lengths; for a repeated key the later value wins.
        for (int i = 0; i < Math.Min(customKeyKeys.Count, customKeyValues.Count); i++) customKeys[customKeyKeys[i]] = customKeyValues[i];
    }
}

[Serializable]
public class FlowerRecord
{
    public string id;
    public FlowerRecordState state;
    public Vector3 position;
    public Quaternion rotation;
    public string containerId;
    public int slotIndex;
    public int swatchIndex;
}
