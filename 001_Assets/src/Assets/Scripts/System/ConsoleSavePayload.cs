/*
 * Validates and upgrades a JSON milestone record, records newly earned milestones, and writes save
 * payloads under a byte budget with a recovery copy. Parse checks the raw shape with JObject
 * before JsonUtility fills the fields, then rejects blank, oversize or repeated keys. Write works
 * out the folder's total size after the write, counting the replaced primary and any recovery
 * copy, before touching any file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public sealed class ConsoleMilestoneState
{
    public int version = 1;
    public List<string> earned = new List<string>();
    // Campaign flags. Defaults survive older v1 documents without them.
    public bool campaignStarted;
    public bool campaignCompleted;

    public static ConsoleMilestoneState Parse(string json)
    {
        if (string.IsNullOrEmpty(json) || json.Length > 256 * 1024)
            throw new FormatException("Unsupported milestone document.");
        var shape = JObject.Parse(json);
        // JsonUtility does not report missing or mistyped fields, so the version must already be
        // the integer 1 and earned an array.
        if (shape["version"]?.Type != JTokenType.Integer || (int)shape["version"] != 1 ||
            shape["earned"]?.Type != JTokenType.Array)
            throw new FormatException("Unsupported milestone document.");
        var state = JsonUtility.FromJson<ConsoleMilestoneState>(json);
        if (state == null || state.earned == null || state.earned.Count > 256)
            throw new FormatException("Invalid milestone document.");
        var seen = new HashSet<string>();
        foreach (var key in state.earned)
        {
            if (string.IsNullOrWhiteSpace(key) || key.Length > 128 || !seen.Add(key))
                throw new FormatException("Invalid earned milestone.");
        }
        // Upgrade an older v1 file: the shop-open milestone implies a completed campaign,
        // and a completed campaign implies a started one.
        state.campaignCompleted |= seen.Contains("ACH_SHOP_OPEN");
        state.campaignStarted |= state.campaignCompleted;
        return state;
    }

    public bool Earn(string key)
    {
        if (string.IsNullOrWhiteSpace(key) || key.Length > 128 || earned.Contains(key))
            return false;
        earned.Add(key);
        // Ordinal match; earning the shop-open key sets both campaign flags, as the upgrade in
        // Parse does.
        if (string.Equals(key, "ACH_SHOP_OPEN", StringComparison.Ordinal))
            campaignStarted = campaignCompleted = true;
        return true;
    }
}

public static class ConsoleSavePayload
{
    public static void Write(string root, string name, string json,
                             bool preserveDamagedPrimary, long maxBytes)
    {
        if (string.IsNullOrWhiteSpace(name) || Path.GetFileName(name) != name || json == null)
            throw new ArgumentException("Invalid save payload name or content.");
        var file = Path.Combine(root, name);
        // When preserving a damaged primary, it is copied to .damaged only if none exists yet, so
        // the first damaged copy is kept; otherwise each write replaces .bak.
        var recovery = Path.ChangeExtension(file, preserveDamagedPrimary ? ".damaged" : ".bak");
        bool copiesPrimary = File.Exists(file) &&
            (!preserveDamagedPrimary || !File.Exists(recovery));
        var encoding = new UTF8Encoding(false);
        byte[] current = copiesPrimary ? File.ReadAllBytes(file) : null;
        // Example: folder 100 bytes, primary 30, new json 40, .bak 30 gives 100-30+40=110, then
        // +30-30 stays 110.
        long after = Directory.GetFiles(root).Sum(path => new FileInfo(path).Length)
            - (File.Exists(file) ? new FileInfo(file).Length : 0)
            + encoding.GetByteCount(json);
        if (copiesPrimary)
            after += current.Length - (File.Exists(recovery) ? new FileInfo(recovery).Length : 0);
        // Checked before any write, so a full allocation leaves every file unchanged.
        if (after > maxBytes)
            throw new IOException("The title's save allocation is full.");
        if (copiesPrimary) File.WriteAllBytes(recovery, current);
        File.WriteAllText(file, json, encoding);
    }
}
