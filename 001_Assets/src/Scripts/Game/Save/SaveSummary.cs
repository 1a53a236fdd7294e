using System;

// What a save slot shows before it is opened.
public struct SaveSummary
{
    public int index;
    public string path;
    public DateTime lastWrite;
    /// <summary>
    /// Total play time in seconds; 5400 is ninety minutes.
    /// </summary>
    public float totalPlayTimeSeconds;
}
