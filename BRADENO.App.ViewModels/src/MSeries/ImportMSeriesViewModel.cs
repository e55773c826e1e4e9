/*
 * Holds one row of series import data as bindable state: project and level names, type, name,
 * value count, date, depth, step length, sequence, turnover type and a zero-measurement text, plus
 * flags for whether the row is new and chosen for import. Each instance setter ignores a value
 * equal to the current one; otherwise it stores the value and raises a change notification under
 * the property's name, so bound views refresh only on real changes. The level list is static, so
 * every instance shares it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging.Messages;
using BRADENO.BusinessObjects;
using SELDANOR.Drivers;

namespace BRADENO.App.ViewModels.MSeries
{
    public class ImportMSeriesViewModel : ObservableObject
    {
        private bool _isNew;

        private bool _selectedForImport;

        private string _projectName = string.Empty;

        private string _mLevelName = string.Empty;

        private string _type = string.Empty;

        private string _name = string.Empty;

        /// <summary>
        /// The value count is held as text and starts as "0" rather than as an empty string.
        /// </summary>
        private string _mvalueCount = "0";

        /// <summary>
        /// The date starts at DateTime.MinValue until one is assigned, and assigning MinValue again
        /// raises nothing.
        /// </summary>
        private DateTime _date = DateTime.MinValue;

        public ImportMSeriesViewModel()
        {
        }

        public string ProjectName
        {
            get => _projectName;
            set
            {
                // An equal value returns early, so no notification fires; the other string, bool,
                // int and DateTime setters below use the same check.
                if (_projectName == value)
                {
                    return;
                }

                _projectName = value;
                OnPropertyChanged(nameof(ProjectName));
            }
        }

        public string MLevelName
        {
            get => _mLevelName;
            set
            {
                if (_mLevelName == value)
                {
                    return;
                }

                _mLevelName = value;
                OnPropertyChanged(nameof(MLevelName));
            }
        }

        public bool IsNew
        {
            get => _isNew;
            set
            {
                if (_isNew == value)
                {
                    return;
                }

                _isNew = value;
                OnPropertyChanged(nameof(IsNew));
            }
        }

        public bool SelectedForImport
        {
            get => _selectedForImport;
            set
            {
                if (_selectedForImport == value)
                {
                    return;
                }

                _selectedForImport = value;
                OnPropertyChanged(nameof(SelectedForImport));
            }
        }

        /// <summary>
        /// The TypeId setter raises its change under this constant, so the constant must stay equal
        /// to the property's name, or listeners that match on that name will miss the change.
        /// </summary>
        public const string TypeIdPropertyName = "TypeId";

        private int _typeId;

        public int TypeId
        {
            get => _typeId;
            set
            {
                if (_typeId == value)
                {
                    return;
                }

                _typeId = value;
                OnPropertyChanged(TypeIdPropertyName);
            }
        }

        public string Type
        {
            get => _type;
            set
            {
                if (_type == value)
                {
                    return;
                }

                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }


        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string MValueCount
        {
            get => _mvalueCount;
            set
            {
                if (_mvalueCount == value)
                {
                    return;
                }

                _mvalueCount = value;
                OnPropertyChanged(nameof(MValueCount));
            }
        }

        public DateTime Date
        {
            get => _date;
            set
            {
                if (_date == value)
                {
                    return;
                }

                _date = value;
                OnPropertyChanged(nameof(Date));
            }
        }
        private double _depth = 0;
        public double Depth
        {
            get => _depth;
            set
            {
                // A change smaller than 0.001 counts as no change: going from 2.0 to 2.0005 keeps
                // 2.0 and raises nothing, while going from 2.0 to 2.002 is stored and notified.
                if(Math.Abs(_depth - value) < 0.0010) return;
                _depth = value;
                OnPropertyChanged(nameof(Depth));
            }
        }

        private double _stepLength = 0;

        public double StepLength
        {
            get => _stepLength;
            set
            {
                // This uses the same 0.001 tolerance as Depth, so a new step length must differ
                // from the current one by at least that much to be stored.
                if(Math.Abs(_stepLength - value) < 0.0010) return;
                _stepLength = value;
                OnPropertyChanged(nameof(StepLength));
            }
        }

        private MPMessfolge _measuringSequence;

        public MPMessfolge MeasuringSequence
        {
            get => _measuringSequence;
            set
            {
                // The check uses ==, so what counts as unchanged depends on how this type defines
                // equality.
                if (_measuringSequence == value) return;
                _measuringSequence = value;
                OnPropertyChanged(nameof(MeasuringSequence));
            }
        }

        private MPUmschlagtyp _turnoverType;
        public MPUmschlagtyp TurnoverType
        {
            get => _turnoverType;
            set
            {
                if(_turnoverType == value) return;
                _turnoverType = value;
                OnPropertyChanged(nameof(TurnoverType));
            }
        }

        /// <summary>
        /// The field is static, so one collection is shared by all instances; it is created once,
        /// when the type is first used.
        /// </summary>
        private static ObservableCollection<BRADENO.BusinessObjects.MLevel> _mLevels = new ObservableCollection<BRADENO.BusinessObjects.MLevel>();

        public static ObservableCollection<BRADENO.BusinessObjects.MLevel> MLevels
        {
            get => _mLevels;
            // Because the property is static, this setter raises no change notification: replacing
            // the collection does not update bound views, while adding or removing items still
            // notifies through the ObservableCollection itself.
            set
            {
                if(_mLevels == value) return;
                _mLevels = value;
            }
        }

        /// <summary>
        /// The zero-measurement text starts as an empty string.
        /// </summary>
        private string _zeroMeasurement = "";

        public string ZeroMeasurement
        {
            get => _zeroMeasurement;
            set
            {
                if (_zeroMeasurement == value) return;
                _zeroMeasurement = value;
                OnPropertyChanged(nameof(ZeroMeasurement));
            }
        }
    }
}
