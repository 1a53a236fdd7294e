using System.Collections.Generic;

/// <summary>The painted-flowers file FlowerPainter writes: the scene painted and what went where.</summary>
[System.Serializable]
public class PaintedFlowerFile
{
    public string sceneName;
    public List<PaintedFlowerEntry> entries = new List<PaintedFlowerEntry>();
}
