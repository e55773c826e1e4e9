/*
 * Avalonia value converters that turn measurement states, sensor states, option numbers,
 * classifications, doubles and booleans into display text or brushes for bindings. Most Convert
 * methods cast the incoming value and catch a failed cast, answering with an empty string, a
 * fallback brush, true, or a BindingNotification that carries the error. The two converters
 * derived from BaseConverter check its design-mode flag first and return fixed placeholder output
 * when it is set. Only InverseBooleanConverter converts back; the others refuse or return an empty
 * notification.
 */
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using BRADENO.App.ViewModels;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Table;
using BRADENO.ServiceLayer.Concrete;
using System;
using System.Globalization;
using BRADENO.Resources;

namespace BRADENO.App.Utilities
{
    public abstract class BaseConverter
    {
        /// <summary>
        /// Cache shared by every converter; it stays null until the static property is first read.
        /// </summary>
        private static bool? _isInDesignMode;
        public bool IsInDesignMode { get { return IsInDesignModeStatic; } }
        public static bool IsInDesignModeStatic
        { 
            get 
            {
                // The first read stores false, and every later read returns the stored value.
                if (!_isInDesignMode.HasValue)
                {
                    _isInDesignMode = false;
                }

                return _isInDesignMode.Value;
            }
        }
    }

    public class DoubleToLengthStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The "0.0" format rounds to one decimal using the current culture rather than the
                // culture argument, so 12.345 becomes "12.3 m". A null or non-double value fails
                // the cast and is caught below.
                return ((double)value).ToString("0.0") + " m";
            }
            catch (Exception e)
            {
                // The error notification lets the binding report the failure, with an empty string
                // as its fallback value.
                return new BindingNotification(e, BindingErrorType.Error, "");
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new BindingNotification(null);
        }
    }

    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null or non-bool value fails the cast and yields true.
                return !(bool)value;
            }
            catch (Exception)
            {
                return true;
            }
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Negation is its own inverse, so ConvertBack repeats Convert, including the
                // fallback to true.
                return !(bool)value;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }

    public class MeasurementStateToStringConverter : BaseConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Designers get a fixed sample text instead of a real lookup.
            if (IsInDesignMode)
            {
                return "Incomplete [DesignTime]";
            }
            
            try
            {
                switch ((MeasurementStates)value)
                {
                    // An incompatible measurement has no text of its own and shows as blank.
                    case MeasurementStates.Incompatible: return ""; 
                    case MeasurementStates.Complete : return MeasurementStateToStringConverterWorkaround.Complete;
                    case MeasurementStates.Incomplete: return MeasurementStateToStringConverterWorkaround.Incomplete;
                    case MeasurementStates.Empty    : return MeasurementStateToStringConverterWorkaround.Empty;
                    case MeasurementStates.VariableStepLengthEmpty: return MeasurementStateToStringConverterWorkaround.VariableStepLengthEmpty;
                    case MeasurementStates.VariableStepLengthValuesAvailable: return MeasurementStateToStringConverterWorkaround.VariableStepLengthNotEmpty;
                    // An unlisted state throws here, and the catch below turns it into a blank,
                    // the same as a failed cast.
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Only one-way bindings are supported; writing back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The static fields are read from the resources once, when the class is first used, and are
    /// not read again afterwards.
    /// </summary>
    public static class MeasurementStateToStringConverterWorkaround
    {
        public static string Complete = TechnicalTerms.vollstaendig;
        public static string Incomplete = TechnicalTerms.abgebrochen;
        public static string Empty = TechnicalTerms.leer;
        public static string VariableStepLengthEmpty = TechnicalTerms.VariableStepLengthEmpty;
        public static string VariableStepLengthNotEmpty = TechnicalTerms.VariableStepLengthNotEmpty;
    }

    public class OptionToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                int val = (int)value;

                // The parameter is matched by its runtime type, so the binding must pass an
                // instance of an options class. A Type object matches no branch and gives "",
                // while a null parameter throws and becomes an error notification.
                if (typeof(OrientationOptions) == parameter.GetType())
                {
                    return OrientationOptions.GetText(val);
                }
                else if (typeof(MeasuringSequenceOptions) == parameter.GetType())
                {
                    return MeasuringSequenceOptions.GetText(val);
                }
                else if (typeof(TurnoverOptions) == parameter.GetType())
                {
                    return TurnoverOptions.GetText(val);
                }

                // An unrecognised parameter type yields an empty text rather than an error.
                return "";
            }
            catch (Exception e)
            {
                return new BindingNotification(e, BindingErrorType.Error, "");
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new BindingNotification(null);
        }
    }

    public class SensorValueStateToColorConverter : BaseConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IsInDesignMode)
            {
                return new SolidColorBrush(Colors.Black);
            }
            
            try
            {
                // Only Ok, Uncertain and NotMonitored return inside the switch. Any other state
                // leaves it and gets the final black, while a null or wrongly typed value fails
                // the cast and is drawn red.
                switch ((SensorValueStates)value)
                {
                    case SensorValueStates.Ok:    return new SolidColorBrush(Color.FromRgb(20, 164, 20));
                    case SensorValueStates.Uncertain: return new SolidColorBrush(Color.FromRgb(138, 135, 135));
                    // A value that is not monitored is drawn in the same black as an unknown
                    // state.
                    case SensorValueStates.NotMonitored: return new SolidColorBrush(Color.FromRgb(0, 0, 0));
                }
            }
            catch (Exception)
            {
                return new SolidColorBrush(Color.FromRgb(238, 31, 26)); //Color of the color "heavy red"
            }
            
            return new SolidColorBrush(Color.FromRgb(0, 0, 0)); //"black"
        }
        

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Background of a table cell by its ValueClassification: none transparent, a warning orange
    /// and an alert red.
    /// </summary>
    public class AlertToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // These are constant patterns on the boxed value, so null or a value of another type
            // matches no case and becomes transparent without throwing.
            switch (value)
            {
                case ValueClassifications.Warning: return new SolidColorBrush(Colors.Orange);
                // This is the same red the sensor converter uses when a cast fails.
                case ValueClassifications.Alert: return new SolidColorBrush(Color.FromRgb(238, 31, 26));
                default: return Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Classifications cannot be written back from a brush.
            throw new NotSupportedException();
        }
    }
}
