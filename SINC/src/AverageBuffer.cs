/*
 * Keeps the last BufCount measured values in a ring buffer with a running sum, and derives a
 * smoothed value from them through SmoothingValue. NewValue is the only writer: it overwrites the
 * oldest slot and keeps _sum and _count in step with the stored values. ClearBuffer resets the
 * counters but does not wipe the array, so every statistic reads only the first _count slots.
 * CountAvgVarianceMinMax returns the count, mean, sample variance and range in one call.
 */
using System;

namespace SINC
{
    public class AverageBuffer
    {
        readonly double[] _buf;
        int _head; /* insert point */
        /// <summary>
        /// Public so that AverageBuffers can compare it with a requested size and recreate the
        /// buffer when the two differ.
        /// </summary>
        public int BufCount = 0; /* max. Anzahl */
        double _sum;
        int _count; /* tatsächliche Anzahl */

        public AverageBuffer(int bufCount)
        {
            BufCount = bufCount;
            ClearBuffer();
            _buf = new double[BufCount];
        }

        public void ClearBuffer()
        {
            _sum = 0;
            _count = 0;
            _head = 0;
        }

        /// <summary>Einen neuen Wert hinzufügen und die laufende Summe neu berechnen.</summary>
        public void NewValue(double mv)
        {
            // Once the buffer is full, the slot at _head holds the oldest value, so it is read
            // before being overwritten and can then leave the sum. Example: BufCount 3 holding 1,
            // 2, 3; adding 4 replaces 1 and _sum goes 6 + 4 - 1 = 9.
            double removed = _buf[_head];
            _buf[_head] = mv;
            _head++;
            if (_head == BufCount) { _head = 0; }

            _sum += mv;
            // Until the buffer is full nothing is dropped, so the value read from the slot is
            // ignored and only the count grows.
            if (_count == BufCount) { _sum -= removed; }
            else { _count++; }
        }

        /// <summary>
        /// Maps a logical index, with 0 as the oldest value, to a slot. When the buffer is full,
        /// _head marks the oldest value: with BufCount 4 and _head 1, index 0 maps to slot 1 and
        /// index 3 to slot 4 - 4 = 0.
        /// </summary>
        double Value(int index)
        {
            if (_count < BufCount) { return _buf[index]; }
            index += _head;
            if (index >= BufCount) { index -= BufCount; }
            return _buf[index];
        }
        double Average()
        {
            return _sum / _count;
        }
        /// <summary>
        /// Weights the i-th oldest value by i + 1, so newer values count more: for a, b, c from
        /// oldest to newest the result is (1a + 2b + 3c) / 6.
        /// </summary>
        double WeightedAverage()
        {
            double weight;
            double sumWeight = 0.0;
            double weightedSum = 0.0;
            int index;
            for (index = _count - 1; index >= 0; index--)
            {
                weight = index + 1;
                weightedSum += weight * Value(index);
                sumWeight += weight;
            }
            return weightedSum / sumWeight;
        }
        /// <summary>
        /// Sample variance with divisor _count - 1; a single value returns 0.0, so the divisor is
        /// not zero in that case.
        /// </summary>
        double Variance(double Average)
        {
            if (_count == 1) { return 0.0; }
            double diff;
            double sum = 0.0;

            for (int i = 0; i < _count; i++)
            {
                diff = _buf[i] - Average;	/* Diff*Diff reduces rounding errors */
                sum += diff * diff;
            }
            return sum / (_count - 1);
        }
        double StandardDeviation(double Average)
        {
            return Math.Sqrt(Variance(Average));
        }
        /// <summary>
        /// Averages only the values within SmoothingParam1 standard deviations of the mean. For 1,
        /// 2, 3, 10 the mean is 4 and the deviation is about 4.08, so with 1.0 the bounds are about
        /// -0.08 and 8.08 and the result is (1 + 2 + 3) / 3 = 2.
        /// </summary>
        double FilterAverageVariance(double SmoothingParam1)
        {
            double avg = Average();
            double maxDiff = SmoothingParam1 * StandardDeviation(avg);

            double val;
            double average2 = 0.0;
            int count2 = 0;

            for (int i = 0; i < _count; i++)
            {
                val = _buf[i];
                if (val >= avg - maxDiff && val <= avg + maxDiff)
                {
                    count2++;
                    average2 += val;
                }
            }
            // Falls back to the plain mean when no value lies within the bounds.
            if (count2 == 0) { return avg; }
            return average2 / count2;
        }
        double Median()
        {
            int medianIndex;
            if (_count == 1) { return _buf[0]; }
            // Sorts a copy so the ring buffer keeps its insertion order for Value and
            // WeightedAverage.
            double[] sortedBuffer = new double[_count];
            for (int i = 0; i < _count; i++)
            {
                sortedBuffer[i] = _buf[i];
            }
            Array.Sort(sortedBuffer);
            // For 5 values the index is 2, the middle one; for 4 values it is 1, and slots 1 and 2
            // are averaged.
            medianIndex = (_count - 1) / 2;
            if (_count % 2 == 0)
            {	/* bei einer geraden Zahl Mittelwert der beiden mittleren Werte */
                return (sortedBuffer[medianIndex] + sortedBuffer[medianIndex + 1]) / 2.0;
            }
            return sortedBuffer[medianIndex];
        }

        private double Min()
        {
            if (_count == 1) { return _buf[0]; }
            double min = double.MaxValue;
            for (int i = 0; i < _count; i++)
            {
                if (_buf[i] < min) { min = _buf[i]; }
            }
            return min;
        }

        private double Max()
        {
            if (_count == 1) { return _buf[0]; }
            double max = double.MinValue;
            for (int i = 0; i < _count; i++)
            {
                if (_buf[i] > max) { max = _buf[i]; }
            }
            return max;
        }

        /// <summary>
        /// Gathers variance, minimum and maximum in a single pass; the average comes in from the
        /// caller.
        /// </summary>
        private void VarianceMinMax(double average, out double variance, out double min, out double max)
        {
            if (_count == 1)
            {
                min = max = _buf[0];
                variance = 0.0;
                return;
            }
            min = double.MaxValue;
            max = double.MinValue;
            double diff;
            double sum = 0.0;

            for (int i = 0; i < _count; i++)
            {
                diff = _buf[i] - average;	/* Diff*Diff reduces rounding errors */
                sum += diff * diff;
                if (_buf[i] < min) { min = _buf[i]; }
                if (_buf[i] > max) { max = _buf[i]; }
            }
            variance = sum / (_count - 1);
        }
        /// <summary>Berechnet aus allen im Puffer befindlichen Werten den Mittelwert oder einen anderen Wert, der dem Mittelwert ähnelt.</summary>
        /// <param name="Smoothing">Der zu verwendende Algorithmus</param>
        /// <param name="SmoothingParam1">Parameter, der für den gewählten Algorithmus benötigt wird oder null</param>
        /// <returns>Berechneter Mittelwert im Rohformat.</returns>
        public double SmoothingValue(SmoothingType Smoothing, double SmoothingParam1)
        {
            switch (Smoothing)
            {
                case SmoothingType.Average:
                    return Average();
                case SmoothingType.Median:
                    return Median();
                case SmoothingType.FilterAverageVariance:  /* Standardabweichung */
                    return FilterAverageVariance(SmoothingParam1);
                case SmoothingType.WeightedAverage:        /* gewichteter Mittelwert */
                    return WeightedAverage();
                case SmoothingType.Min:        /* Minimum */
                    return Min();
                case SmoothingType.Max:        /* Maximum */
                    return Max();
                default:
                    return 0.0;
            }
        }

        public void CountAvgVarianceMinMax(out int count, out double average, out double variance, out double min, out double max)
        {
            count = _count;
            // The mean is computed first because VarianceMinMax needs it for the squared
            // deviations.
            average = Average();
            VarianceMinMax(average, out variance, out min, out max);
        }
    }
}
