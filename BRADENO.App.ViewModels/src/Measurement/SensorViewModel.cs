/*
 * Wraps a Sensor business object for display, together with a measured value, a monitoring state
 * and an error count. Replacing the business object raises a change notification for every
 * property name of Sensor. Changing Value raises notifications for both formatted value strings,
 * which the sensor class computes from the current value on each read. Name, description, unit and
 * both formatted values are read through BusinessObject.Sensorclass, so BusinessObject must be set
 * before they are read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BRADENO.BusinessObjects;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Concrete;
using SELDANOR.Drivers;

namespace BRADENO.App.ViewModels.Measurement
{
    public class SensorViewModel : ObservableObject
    {
        private Sensor _businessObject;

        private double _value;
        private int _errorCount;

        /// <summary>
        /// Starts as NotMonitored until something assigns another state.
        /// </summary>
        private SensorValueStates _sensorValueState = SensorValueStates.NotMonitored;

        public const string ValueStatePropertyName = nameof(ValueState);
        public const string FormattedValuePropertyName = nameof(FormattedValue);
        /// <summary>
        /// Holds "FormatMValueMaxPrecision", the actual property name, so a notification raised
        /// with this constant refreshes that property.
        /// </summary>
        public const string FormattedValueMaxPrecisionPropertyName = nameof(FormatMValueMaxPrecision);

        public SensorViewModel()
        {
        }

        public Sensor BusinessObject
        {
            get => _businessObject;
            set
            {
                _businessObject = value;
                // One notification per public property name of Sensor, found by reflection.
                // Properties of this class whose names differ from Sensor's, such as
                // FormattedValue, get no notification from this setter.
                foreach (var property in typeof(Sensor).GetProperties())
                {
                    OnPropertyChanged(property.Name);
                }
            }
        }

        public Orientierung Orientation { get; set; }

        public double Value
        {
            get => _value;
            set
            {
                // Exact double comparison: an identical value raises nothing, while any difference
                // refreshes both formatted strings.
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged(FormattedValuePropertyName);
                OnPropertyChanged(FormattedValueMaxPrecisionPropertyName);
            }
        }

        public SensorValueStates ValueState
        {
            get => _sensorValueState;
            set
            {
                if (_sensorValueState == value)
                    return;
                _sensorValueState = value;
                OnPropertyChanged(ValueStatePropertyName);
            }
        }

        /// <summary>
        /// Throws NullReferenceException if BusinessObject or its Sensorclass is null.
        /// </summary>
        public string FormattedValue => BusinessObject.Sensorclass.FormatAndScaleMValue(Value);
        public string FormatMValueMaxPrecision => BusinessObject.Sensorclass.FormatMValueMaxPrecision(Value);
        public string Name => BusinessObject.Sensorclass.Name;
        public string Description => BusinessObject.Sensorclass.Description;
        public string Unit => BusinessObject.Sensorclass.DisplayUnit;

        public int LastErrorCode { get; set; }

        /// <summary>
        /// Notifies on every assignment, even an unchanged one, and also refreshes ErrorVisible.
        /// </summary>
        public int ErrorCount
        {
            get => _errorCount;
            set
            {
                _errorCount = value;
                OnPropertyChanged(nameof(ErrorCount));
                OnPropertyChanged(nameof(ErrorVisible));
            }
        }

        /// <summary>
        /// Always false, whatever ErrorCount holds.
        /// </summary>
        public bool ErrorVisible => false;
    }
}
