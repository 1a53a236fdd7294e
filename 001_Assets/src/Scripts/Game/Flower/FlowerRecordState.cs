/// <summary>
/// Whether a flower record is loose or held in a container.
/// </summary>
public enum FlowerRecordState
{
    Loose,
    InContainer,
}
