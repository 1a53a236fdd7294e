// The flower kinds that exist at all.
public enum FlowerType
{
    Rose = 0,
    Tulip = 1,
    Sunflower = 2,
    Daisy = 3,
    Lily = 4,
    Daffodil = 5,
    Lavender = 6,
    Poppy = 7,

    /// <summary>
    /// 8 to 10 are unassigned; the values are explicit, so new kinds mustn't reuse existing
    /// numbers.
    /// </summary>
    Gerbera = 11,
    CallaLily = 12,
    Carnation = 13,
    Delphinium = 14,
    Hydrangea = 15,
    Peony = 16,
    Ranunculus = 17,
}
