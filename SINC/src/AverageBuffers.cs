namespace SINC
{
    /// <summary>
    /// Holds one lazily created buffer per channel. The channel must be 0..29, or the array access
    /// throws.
    /// </summary>
    public class AverageBuffers
    {
        const int MaxCountChannels = 30;

        readonly AverageBuffer[] _buffers = new AverageBuffer[MaxCountChannels];

        private void CheckAndCreateBuffer(int channel, int averageCount)
        {
            // A different averageCount replaces the buffer, so every stored value of that channel
            // is discarded.
            if (_buffers[channel] == null || _buffers[channel].BufCount != averageCount)
            {	/* noch kein Puffer oder Puffergröße wurde geändert. Puffer löschen und neu anlegen. */
                _buffers[channel] = new AverageBuffer(averageCount);
            }
        }
        /// <summary>Einen neuen Wert zum Puffer hinzufügen.</summary>
        public void NewValue(int channel, int averageCount, double mv)
        {
            // Every public call passes averageCount, so any call with a new size also resets the
            // channel.
            CheckAndCreateBuffer(channel, averageCount);
            _buffers[channel].NewValue(mv);
        }
        /// <summary>Berechnet aus allen im Puffer befindlichen Werten den Mittelwert oder einen anderen Wert, der dem Mittelwert ähnelt.</summary>
        /// <param name="channel">Kanalnummer nullbasiert.</param>
        /// <param name="averageCount">Puffergröße</param>
        /// <param name="smoothing">der zu verwendende Algorithmus</param>
        /// <param name="smoothingParam1">Parameter, der für den gewählten Algorithmus benötigt wird</param>
        /// <returns>berechneter Mittelwert im Rohformat.</returns>
        public double SmoothingValue(int channel, int averageCount, SmoothingType smoothing, double smoothingParam1)
        {
            CheckAndCreateBuffer(channel, averageCount);
            return _buffers[channel].SmoothingValue(smoothing, smoothingParam1);
        }
        public void CountAvgVarianceMinMax(int channel, int averageCount, out int count, out double average, out double variance, out double min, out double max)
        {
            CheckAndCreateBuffer(channel, averageCount);
            _buffers[channel].CountAvgVarianceMinMax(out count, out average, out variance, out min, out max);
        }
        public void ClearBuffer(int channel, int averageCount)
        {
            // Clearing a missing or differently sized channel first creates it at the requested
            // size.
            CheckAndCreateBuffer(channel, averageCount);
            _buffers[channel].ClearBuffer();
        }
    }
}
