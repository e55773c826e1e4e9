/*
 * Pairs values of several device and business enumerations with a display text and a zero-based
 * list position, so view models can bind lists of choices and translate between a selected
 * position, the enum value and its label. Each options class is a List subclass whose constructor
 * fills its entries. Its static GetIndex, GetValue and GetText build a fresh list on every call,
 * search it with FirstOrDefault, and return a fallback chosen per method when nothing matches.
 * TurnoverOptions works differently: its entries sit in a lazily filled static list, and its
 * lookups by value or by index search the instance itself. The step-length choices depend on the
 * configured motor type, which is read through the Ninject kernel.
 */
using Ninject;

using SELDANOR.Drivers;

using System;
using System.Collections.Generic;
using System.Linq;

namespace BRADENO.App.ViewModels
{
    /// <summary>
    /// Choice whose value is a string rather than a number. ToString gives "#Index Text Value", so
    /// Index 3, Text "a" and Value "b" yield "#3 a b".
    /// </summary>
    public class TextOption
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public int Index { get; set; }

        public override string ToString()
        {
            return $"#{Index} {Text} {Value}";
        }
    }
    /// <summary>
    /// Base choice with an int Value, where Index is the position a list control reports. The
    /// derived classes below hide Value with an enum-typed property of the same name.
    /// </summary>
    public class Option
    {
        public string Text { get; set; }
        public int Value { get; set; }
        public int Index { get; set; }

        public override string ToString()
        {
            return $"#{Index} {Text} {Value}";
        }
    }
    public class OrientationOption : Option
    {
        /// <summary>
        /// This hides rather than overrides, so code holding the object as an Option reads the base
        /// int Value, not this enum.
        /// </summary>
        public new Orientierung Value { get; set; }
    }

    public class LanguageOption : Option
    {

    }

    /// <summary>
    /// The Index of each entry equals its position in the list, so a selected position maps
    /// straight to an entry.
    /// </summary>
    public class OrientationOptions : List<OrientationOption>
    {
        public OrientationOptions()
        {
            Add(new OrientationOption { Index = 0, Value = Orientierung.Vertikal, Text = Resources.TechnicalTerms.vertikal });
            Add(new OrientationOption { Index = 1, Value = Orientierung.Horizontal, Text = Resources.TechnicalTerms.horizontal });
        }

        /// <summary>
        /// A value with no entry, such as VertikalOderHorizontal, returns 0, which is the Vertikal
        /// position.
        /// </summary>
        public static int GetIndex(Orientierung enumerationValue)
        {
            var i = new OrientationOptions().FirstOrDefault(x => x.Value == enumerationValue);
            if (i != null)
            {
                return i.Index;
            }

            return 0;
        }

        /// <summary>
        /// An unknown index yields VertikalOderHorizontal instead of throwing.
        /// </summary>
        public static Orientierung GetValue(int index)
        {
            var i = new OrientationOptions().FirstOrDefault(x => x.Index == index);
            if (i != null)
            {
                return i.Value;
            }

            return Orientierung.VertikalOderHorizontal;
        }

        /// <summary>
        /// An index other than 0 or 1 returns the NotSpecified resource text.
        /// </summary>
        public static string GetText(int index)
        {
            var i = new OrientationOptions().FirstOrDefault(x => x.Index == index);
            if (i != null)
            {
                return i.Text;
            }

            return Resources.AppResources.NotSpecified;
        }
    }

    public class MeasuringSequenceOption : Option
    {
        public new MPMessfolge Value { get; set; }
    }

    /// <summary>
    /// Fourteen fixed entries with indexes 0 to 13 in list order. The texts are literal patterns,
    /// not resource strings, so they read the same in every language.
    /// </summary>
    public class MeasuringSequenceOptions : List<MeasuringSequenceOption>
    {
        public MeasuringSequenceOptions()
        {
            Add(new MeasuringSequenceOption { Index = 0, Value = MPMessfolge.mf01, Text = "01" });
            Add(new MeasuringSequenceOption { Index = 1, Value = MPMessfolge.mf01u01, Text = "01-01" });
            Add(new MeasuringSequenceOption { Index = 2, Value = MPMessfolge.mf01u10, Text = "01-10" });
            Add(new MeasuringSequenceOption { Index = 3, Value = MPMessfolge.mf10, Text = "10" });
            Add(new MeasuringSequenceOption { Index = 4, Value = MPMessfolge.mf10u10, Text = "10-10" });
            Add(new MeasuringSequenceOption { Index = 5, Value = MPMessfolge.mf10u01, Text = "10-01" });
            Add(new MeasuringSequenceOption { Index = 6, Value = MPMessfolge.mf0101u0101, Text = "0101-0101" });
            Add(new MeasuringSequenceOption { Index = 7, Value = MPMessfolge.mf0110u0110, Text = "0110-0110" });
            Add(new MeasuringSequenceOption { Index = 8, Value = MPMessfolge.mf1010u1010, Text = "1010-1010" });
            Add(new MeasuringSequenceOption { Index = 9, Value = MPMessfolge.mf1001u1001, Text = "1001-1001" });
            Add(new MeasuringSequenceOption { Index = 10, Value = MPMessfolge.mf01u01_01u01, Text = "01-01 01-01" });
            Add(new MeasuringSequenceOption { Index = 11, Value = MPMessfolge.mf01u01_10u10, Text = "01-01 10-10" });
            Add(new MeasuringSequenceOption { Index = 12, Value = MPMessfolge.mf10u10_10u10, Text = "10-10 10-10" });
            Add(new MeasuringSequenceOption { Index = 13, Value = MPMessfolge.mf10u10_01u01, Text = "10-10 01-01" });
        }

        /// <summary>
        /// A value that is not listed falls back to index 0, which is mf01.
        /// </summary>
        public static int GetIndex(MPMessfolge enumerationValue)
        {
            var i = new MeasuringSequenceOptions().FirstOrDefault(x => x.Value == enumerationValue);
            if (i != null)
            {
                return i.Index;
            }

            return 0;
        }

        /// <summary>
        /// Unlike GetIndex, an unknown index falls back to mf01u01, which sits at index 1,
        /// not at index 0.
        /// </summary>
        public static MPMessfolge GetValue(int index)
        {
            var i = new MeasuringSequenceOptions().FirstOrDefault(x => x.Index == index);
            if (i != null)
            {
                return i.Value;
            }

            return MPMessfolge.mf01u01;
        }

        /// <summary>
        /// An unknown index, such as 14, returns the NotSupported text rather than the NotSpecified
        /// text the other lists use.
        /// </summary>
        public static string GetText(int index)
        {
            var i = new MeasuringSequenceOptions().FirstOrDefault(x => x.Index == index);
            if (i != null)
            {
                return i.Text;
            }

            return Resources.AppResources.NotSupported;
        }
    }

    public class TurnoverOption : Option
    {
        public new MPUmschlagtyp Value { get; set; }
    }

    /// <summary>
    /// No constructor adds entries here. The full set lives in the static AllOptions, and a new
    /// instance starts empty.
    /// </summary>
    public class TurnoverOptions : List<TurnoverOption>
    {
        /// <summary>
        /// Shared by every caller and filled on the first read of AllOptions.
        /// </summary>
        private static List<TurnoverOption> _allOptions = new();
        public static List<TurnoverOption> AllOptions
        {
            get
            {
                // The list is refilled only when it is empty. Assigning an empty list through the
                // setter therefore rebuilds the five defaults on the next read, while an assigned
                // non-empty list is kept as is.
                if (_allOptions.Count == 0)
                {
                    _allOptions.Add(new TurnoverOption { Index = 0, Value = MPUmschlagtyp.usKeiner, Text = TechnicalTermsWorkaround.UmschlagKeiner });
                    _allOptions.Add(new TurnoverOption { Index = 1, Value = MPUmschlagtyp.us180Grad, Text = TechnicalTermsWorkaround.UmschlagDrehung180 });
                    _allOptions.Add(new TurnoverOption { Index = 2, Value = MPUmschlagtyp.usAnschlussvert, Text = TechnicalTermsWorkaround.UmschlagAnschlussvert });
                    _allOptions.Add(new TurnoverOption { Index = 3, Value = MPUmschlagtyp.us90Gradlinks, Text = TechnicalTermsWorkaround.UmschlagDrehung90 });
                    _allOptions.Add(new TurnoverOption { Index = 4, Value = MPUmschlagtyp.us180GradSchrittw, Text = TechnicalTermsWorkaround.UmschlagDrehung180GradSchrittw });
                }

                return _allOptions;
            }
            set => _allOptions = value;
        }
        /// <summary>
        /// Static fields are assigned once, when this class is first used, so later reads return
        /// the strings captured at that point.
        /// </summary>
        public static class TechnicalTermsWorkaround
        {
            public static string UmschlagKeiner = Resources.TechnicalTerms.UmschlagKeiner;
            public static string UmschlagDrehung180 = Resources.TechnicalTerms.UmschlagDrehung180;
            public static string UmschlagAnschlussvert = Resources.TechnicalTerms.UmschlagAnschlussvert;
            public static string UmschlagDrehung90 = Resources.TechnicalTerms.UmschlagDrehung90;
            public static string UmschlagDrehung180GradSchrittw = Resources.TechnicalTerms.UmschlagDrehung180GradSchrittw;
        }

        /// <summary>
        /// Searches the entries held by this instance, not AllOptions. On an instance with no
        /// entries, every value returns 0.
        /// </summary>
        public int GetIndex(MPUmschlagtyp enumerationValue)
        {
            var i = this.FirstOrDefault(x => x.Value == enumerationValue);
            if (i != null)
            {
                return i.Index;
            }

            return 0;
        }

        /// <summary>
        /// Also searches only this instance. When nothing matches it returns usKeiner, which is
        /// index 0 in AllOptions.
        /// </summary>
        public MPUmschlagtyp GetValue(int index)
        {
            var i = this.FirstOrDefault(x => x.Index == index);
            if (i != null)
            {
                return i.Value;
            }

            return MPUmschlagtyp.usKeiner;
        }

        /// <summary>
        /// Because this method is static, it reads AllOptions, which fills that list on first use.
        /// </summary>
        public static string GetText(int index)
        {
            var i = AllOptions.FirstOrDefault(x => x.Index == index);
            if (i != null)
            {
                return i.Text;
            }

            return Resources.AppResources.NotSpecified;
        }
    }

    public class StepLengthModeOption : Option
    {
        public new BusinessObjects.Enums.StepLengthMode Value { get; set; }
    }

    /// <summary>
    /// The contents depend on configuration. A pulse-encoder motor gets Fixed and Variable at
    /// indexes 0 and 1, and any other motor type gets only Continuous at index 0.
    /// </summary>
    public class StepLengthModeOptions : List<StepLengthModeOption>
    {
        public static class TechnicalTermsWorkaround
        {
            public static string Fixed = Resources.TechnicalTerms.StepLengthFixed;
            public static string Variable = Resources.TechnicalTerms.StepLengthVariable;
            public static string Continuous = Resources.TechnicalTerms.ContinualMotorMeasurement;
        }
        public StepLengthModeOptions()
        {
            // Each construction resolves the configuration service from the kernel and loads the
            // configuration. Every static helper below constructs a new list, so every lookup
            // repeats that load.
            var configurationDataService = BusinessObjects.NinjectKernel.GetStandardKernel().Get<BRADENO.ServiceLayer.DataService.Abstract.IConfigurationDataService>();

            var configuration = configurationDataService.Get(false);

            if (configuration.MotorType == BusinessObjects.MotorType.Pulsgeber)
            {
                Add(new StepLengthModeOption { Index = 0, Value = BusinessObjects.Enums.StepLengthMode.Fixed, Text = StepLengthModeOptions.TechnicalTermsWorkaround.Fixed });
                Add(new StepLengthModeOption { Index = 1, Value = BusinessObjects.Enums.StepLengthMode.Variable, Text = StepLengthModeOptions.TechnicalTermsWorkaround.Variable });
            }
            else
            {
                Add(new StepLengthModeOption { Index = 0, Value = BusinessObjects.Enums.StepLengthMode.Continuous, Text = StepLengthModeOptions.TechnicalTermsWorkaround.Continuous });
            }
        }

        /// <summary>
        /// An unlisted mode returns 0. With a non-pulse motor, Fixed and Variable both map to 0,
        /// the Continuous position.
        /// </summary>
        public static int GetIndex(BusinessObjects.Enums.StepLengthMode enumerationValue)
        {
            var i = new StepLengthModeOptions().FirstOrDefault(x => x.Value == enumerationValue);
            if (i != null)
            {
                return i.Index;
            }

            return 0;
        }

        /// <summary>
        /// The fallback is Fixed even when the list holds only Continuous. With a non-pulse motor,
        /// index 1 finds nothing and returns Fixed.
        /// </summary>
        public static BusinessObjects.Enums.StepLengthMode GetValue(int index)
        {
            var i = new StepLengthModeOptions().FirstOrDefault(x => x.Index == index);
            if (i != null)
            {
                return i.Value;
            }

            return BusinessObjects.Enums.StepLengthMode.Fixed;
        }

        public static string GetText(int index)
        {
            var i = new StepLengthModeOptions().FirstOrDefault(x => x.Index == index);
            if (i != null)
            {
                return i.Text;
            }

            return Resources.AppResources.NotSpecified;
        }
    }
}
