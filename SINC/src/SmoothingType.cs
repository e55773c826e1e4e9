/*
 * Names six smoothing methods, including averaging, median, minimum and maximum.
 */
namespace SINC
{
    public enum SmoothingType
    {
        Average,
        Median,
        FilterAverageVariance,
        WeightedAverage,
        Min,
        Max
    }
}
