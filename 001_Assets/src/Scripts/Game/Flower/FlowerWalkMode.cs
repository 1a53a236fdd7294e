public enum FlowerWalkMode
{
    ShoveFlowers,
    ClimbFlowers,
    PassThrough,
}
