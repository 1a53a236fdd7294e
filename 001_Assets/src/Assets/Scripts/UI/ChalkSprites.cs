using UnityEngine;

/// <summary>
/// Procedurally drawn UI sprites.
///
/// Every sprite the menus and captions need is painted here, pixel by pixel,
/// so the project ships without texture assets and every sprite shares one
/// house look: warm white, like chalk drawn by hand.
/// Gameplay sprites (tick) sit opaque.
/// Atmosphere sprites (columns, washes) fade to nothing at every edge,
/// so stacked they read as light rather than paper.
/// </summary>
public static class ChalkSprites
{
    /// <summary>
    /// Each sprite is built on first access and cached here. Unity's overloaded null test treats a
    /// destroyed sprite as missing, so it gets rebuilt rather than returned.
    /// </summary>
    static Sprite tick;
    static Sprite key;
    static Sprite softPanel;
    static Sprite softWash;
    static Sprite softColumn;
    /// <summary>
    /// FalloffX and FalloffY serve both as the column's 9-slice borders and as inputs to the
    /// stacking helpers, so changing one changes both.
    /// </summary>
    const float SoftColumnCore = 8f;
    const float SoftColumnFalloffX = 64f;
    const float SoftColumnFalloffY = 90f;

    /// <summary>A chalk key: ring head, long stem, two teeth.</summary>
    public static Sprite Key
    {
        get
        {
            if (key != null) return key;

            const int size = 128;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    var p = new Vector2(x, y);
                    // Ring head: thick circle outline
                    var head = Mathf.Abs(Vector2.Distance(p, new Vector2(36, 90)) - 20) - 3;
                    // Long stem with two teeth at the end
                    var stem = KeyStroke(p, new Vector2(50, 76), new Vector2(100, 26));
                    var tooth1 = KeyStroke(p, new Vector2(84, 42), new Vector2(96, 54));
                    var tooth2 = KeyStroke(p, new Vector2(97, 29), new Vector2(109, 41));
                    // Taking the minimum of the signed distances joins ring, stem and teeth into
                    // one shape.
                    var d = Mathf.Min(Mathf.Min(head, stem), Mathf.Min(tooth1, tooth2));
                    // 3px-radius stroke; the 0.82 floor keeps strokes
                    // bright so the sprite never dims at idle
                    var c = Mathf.Clamp01(1f - d);
                    var n = 0.82f + 0.18f * Mathf.PerlinNoise(x * 0.8f, y * 0.8f);
                    texture.SetPixel(x, y, new Color(1, 1, 1, c * n));
                }
            }

            // Apply uploads the SetPixel writes; without it the sprite shows none of them.
            texture.Apply();
            key = Sprite.Create(texture, new Rect(0, 0, size, size),
                new Vector2(0.5f, 0.5f), 100f);
            return key;
        }
    }

    /// <summary>Signed distance to a 3px-radius stroke between two
    /// points.</summary>
    static float KeyStroke(Vector2 point, Vector2 start, Vector2 end)
    {
        var direction = end - start;
        // start and end must differ, or this divides by zero. Clamping t keeps the nearest point
        // on the segment, which gives rounded caps.
        var t = Mathf.Clamp01(Vector2.Dot(point - start, direction)
                              / direction.sqrMagnitude);
        return Vector2.Distance(point, start + t * direction) - 3f;
    }

    public static Sprite Tick => tick != null ? tick : tick = MakeTick();
    /// <summary>Premultiplied white and soft at every edge, so a dust
    /// panel or a dark dais can sit on the page as a wash instead of the
    /// card it would have been a moment ago.</summary>
    public static Sprite SoftPanel => softPanel != null ? softPanel : softPanel = MakeSoftPanel();
    /// <summary>Horizontal strip under a label. 256x64 because text labels
    /// routinely run wide and then get stretched; a square wash smears
    /// visibly to twice its height.</summary>
    public static Sprite SoftWash => softWash != null ? softWash : softWash = MakeSoftWash();
    /// <summary>A beam bar: lit in the middle, fading out towards its
    /// edges.</summary>
    public static Sprite SoftColumn => softColumn != null ? softColumn : softColumn = MakeSoftColumn();

    /// <summary>Stacked instance strength at a side-fade distance.</summary>
    public static float SoftColumnMultiplier(float sideFade)
    {
        // Clamped to at least 1 so zero or negative input cannot divide by zero. For example,
        // sideFade 32 gives 64 / 32 = 2, and anything up to 1 gives 64.
        return SoftColumnFalloffX / Mathf.Max(1f, sideFade);
    }

    /// <summary>Distance before cumulative instance strength reaches full.</summary>
    public static float SoftColumnEndFade(float sideFade)
    {
        // This works out to 90 * max(1, sideFade) / 64, so sideFade 32 gives 90 / 2 = 45.
        return SoftColumnFalloffY / SoftColumnMultiplier(sideFade);
    }

    static Sprite MakeSoftColumn()
    {
        const int width = 136;
        const int height = 188;
        // The flat core as a fraction of the half extent: 8/136 of the 68px half width is 4px, so
        // the lit core is 8px across, and likewise 8px tall.
        const float flatX = SoftColumnCore / width;
        const float flatY = SoftColumnCore / height;
        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.wrapMode = TextureWrapMode.Clamp;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Maps each pixel centre to 0 at the middle, rising towards 1 at the edge; x = 0
                // gives about 0.993.
                var distanceX = Mathf.Abs((x + 0.5f) / width * 2f - 1f);
                var distanceY = Mathf.Abs((y + 0.5f) / height * 2f - 1f);
                float falloff = Falloff(distanceX, flatX) * Falloff(distanceY, flatY);
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, falloff));
            }
        }

        texture.Apply();
        // Borders of 64 and 90 leave exactly the 8x8 flat core (136 - 128, 188 - 180) as the
        // stretched middle. Stretching therefore widens only the uniform part, and the fades keep
        // their pixel size.
        var border = new Vector4(SoftColumnFalloffX, SoftColumnFalloffY,
            SoftColumnFalloffX, SoftColumnFalloffY);
        return Sprite.Create(texture, new Rect(0, 0, width, height),
            new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, border);
    }

    static Sprite MakeSoftPanel()
    {
        const int size = 160;
        const float radius = 42f;
        var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
        texture.wrapMode = TextureWrapMode.Clamp;
        // Half-size equals the centre, so the box boundary touches the texture edge and alpha
        // reaches zero there.
        var centre = new Vector2(size, size) * 0.5f;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                var point = new Vector2(x + 0.5f, y + 0.5f) - centre;
                // d is 0 at the texture edge and -30 thirty pixels in; the alpha below ramps
                // across that band, so 15px in gives 0.5.
                var d = RoundedBoxDistance(point, centre, radius);
                // One premultiplied edge for every caller: the sprite's own
                // colour tints it, so panels and washes share the same texels
                var alpha = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(-d / 30f));
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }
        texture.Apply();
        // 9-slice: the corners keep their soft edge when a panel is
        // stretched to wash a full-bleed screen
        const float inset = radius + 30f;
        // The 72px borders cover the 42px corner radius plus the 30px fade. In the 16px middle
        // strips alpha varies along one axis only, so stretching shows no seam.
        return Sprite.Create(texture, new Rect(0, 0, size, size),
            new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
            new Vector4(inset, inset, inset, inset));
    }

    static Sprite MakeSoftWash()
    {
        const int width = 256;
        const int height = 64;
        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.wrapMode = TextureWrapMode.Clamp;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                var distanceX = Mathf.Abs((x + 0.5f) / width * 2f - 1f);
                var distanceY = Mathf.Abs((y + 0.5f) / height * 2f - 1f);
                // Flat for 70% of the half width (about 90 of 128px) and 50% of the half height
                // (16 of 32px), then fading to zero at every edge.
                var alpha = Falloff(distanceX, 0.7f) * Falloff(distanceY, 0.5f);
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        texture.Apply();
        return Sprite.Create(texture, new Rect(0, 0, width, height),
            new Vector2(0.5f, 0.5f), 100f);
    }

    /// <summary>Full brightness out to the flat fraction of the half
    /// extent, then a smooth ramp to nothing at the edge.</summary>
    static float Falloff(float fromCentre, float flatFraction)
    {
        // InverseLerp clamps, so anything inside the flat fraction returns 1 and the edge returns
        // 0. With flat 0.7, fromCentre 0.85 gives fade 0.5 and brightness 0.5.
        var fade = Mathf.InverseLerp(flatFraction, 1f, fromCentre);
        return 1f - Mathf.SmoothStep(0f, 1f, fade);
    }

    /// <summary>Rounded-box signed distance: negative inside, zero on the
    /// boundary. Used as the panel's alpha rule so every call site shares
    /// one soft edge.</summary>
    static float RoundedBoxDistance(Vector2 point, Vector2 half, float radius)
    {
        // Folds the point into one quadrant so a single corner serves all four.
        var q = new Vector2(Mathf.Abs(point.x), Mathf.Abs(point.y)) - half + Vector2.one * radius;
        var outside = Vector2.Max(q, Vector2.zero).magnitude;
        var inside = Mathf.Min(Mathf.Max(q.x, q.y), 0f);
        // With half 80 and radius 42, the centre gives -72 and the middle of an edge gives 0.
        return outside + inside - radius;
    }

    static Sprite MakeTick()
    {
        const int size = 64;
        var mark = new Vector2(13, 33);
        var vertex = new Vector2(27, 18);
        var end = new Vector2(52, 48);

        var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
        texture.wrapMode = TextureWrapMode.Clamp;

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                var p = new Vector2(x + 0.5f, y + 0.5f);
                var distance = Mathf.Min(
                    DistanceToSegment(p, mark, vertex),
                    DistanceToSegment(p, vertex, end));
                // Four-pixel-radius stroke with a one-pixel antialiased edge
                var coverage = Mathf.Clamp01(4.5f - distance + 0.5f);
                // Coverage is 5 - distance: 1 up to 4px from the line, 0.5 at 4.5px, and 0 from
                // 5px.
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, coverage));
            }
        }

        texture.Apply();
        return Sprite.Create(texture, new Rect(0, 0, size, size),
            new Vector2(0.5f, 0.5f), 100f);
    }

    static float DistanceToSegment(Vector2 point, Vector2 start, Vector2 end)
    {
        var direction = end - start;
        // start and end must differ, or this divides by zero.
        var t = Mathf.Clamp01(Vector2.Dot(point - start, direction) / direction.sqrMagnitude);
        return Vector2.Distance(point, start + direction * t);
    }
}
