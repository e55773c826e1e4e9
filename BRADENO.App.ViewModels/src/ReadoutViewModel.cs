/*
 * Backs the readout page, which lists measurement series read from a device and imports the ones
 * the user selects. Init turns the series in a ReadoutData into ImportMSeriesViewModel rows,
 * choosing project and level names and preselecting series whose data is untransferred or changed.
 * The select-all and deselect-all commands toggle those rows. The import command maps the selected
 * rows back onto the device series, writes the edited names into them and passes them, together
 * with ReadoutData, to the driver service. The clock properties read and write ReadoutData
 * directly, so Init must run before they are read.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using BRADENO.App.ViewModels.Companies;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;

using Ninject;

using NLog;

using SELDANOR.Drivers;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace BRADENO.App.ViewModels
{
    public class ReadoutViewModel : PageViewModelBase
    {
        private readonly Logger _logger = LogManager.GetLogger("ReadoutViewModel");
        private readonly IDriverService _driverService;
        private readonly IMessageBox _messageBox;
        private readonly IMessenger _messenger;
        /// <summary>
        /// Supplies the selected company whose GlobalId is passed to the readout.
        /// </summary>
        private readonly ObservableCompanyCollection _observableCompanyCollection;
        private bool _mLevelIsUnknown;
        /// <summary>
        /// Set by Init and kept afterwards; the import command and the clock properties all read
        /// and change this same object.
        /// </summary>
        private ReadoutData ReadoutData { get; set; }
        public ObservableCollection<MSeries.ImportMSeriesViewModel> ImportMSeries { get; } = new ObservableCollection<MSeries.ImportMSeriesViewModel>();

        /// <summary>
        /// Starts empty. Init replaces it only when the device does not report levels itself.
        /// </summary>
        private ObservableCollection<MLevel> _mLevels = new ObservableCollection<MLevel>();

        public ReadoutViewModel(IDriverService driverService, IMessageBox messageBox, IMessenger messenger, ObservableCompanyCollection observableCompanyCollection)
        {
            _driverService = driverService;
            _messageBox = messageBox;
            _messenger = messenger;
            _observableCompanyCollection = observableCompanyCollection;
        }

        #region methods
        /// <summary>
        /// Rebuilds the rows from scratch on each call. The other members read the ReadoutData
        /// stored here, so this must run first.
        /// </summary>
        public void Init(ReadoutData readoutData)
        {
            ReadoutData = readoutData;
            if (!readoutData.Messpegelunterstuetzung)
            {
                MLevels = new ObservableCollection<MLevel>(readoutData.MLevelsInSelectedProject);
            }

            ImportMSeries.Clear();
            // Keeps series with data: positive counts, or -1, which means the count is unknown.
            // Zero-count series and data-logger series get no row, so they can never be imported.
            foreach (var mSeries in readoutData.Messprojekte.Where(x => x.Datentyp != MPDatentyp.Datalogger && (x.Anzahl > 0 || x.Anzahl == -1)))
            {
                MSeries.ImportMSeriesViewModel importSeries = new MSeries.ImportMSeriesViewModel();

                // With project support and no project chosen, each row keeps the project the
                // device reported. Otherwise every row takes the chosen project's name.
                if (readoutData.ProjektUnterstuetzung && readoutData.SelectedProject == null)
                {
                    importSeries.ProjectName = mSeries.ProjektName;
                }
                else
                {
                    // Stops the whole build, not only this series: rows added so far stay in the
                    // list, and later series get no row.
                    if (readoutData.SelectedProject == null)
                    {
                        _logger.Error("Selected project is null!");
                        return;
                    }
                    importSeries.ProjectName = readoutData.SelectedProject.Name;
                }

                // Set for each row that is built. The flag is the same for every series, so all
                // rows set the same value, and when no row is built the previous value stays.
                if (readoutData.Messpegelunterstuetzung)
                {
                    MLevelIsUnknown = false;
                    importSeries.IsNew = false;
                    importSeries.MLevelName = mSeries.MesspegelName;
                }
                else
                {
                    MLevelIsUnknown = true;
                    // The longest matching prefix wins. With no match, the level selected in
                    // ReadoutData is used.
                    var nearestMLevel = GetMLevelByPrefix(mSeries.Name);
                    if (nearestMLevel == null)
                    {
                        importSeries.MLevelName = readoutData.SelectedMLevel.Name;
                    }
                    else
                    {
                        importSeries.MLevelName = nearestMLevel.Name;
                    }

                    // Static property, so every row shares this one collection of levels to choose
                    // from.
                    MSeries.ImportMSeriesViewModel.MLevels = MLevels;
                }

                // An unknown count (-1) shows as an empty cell.
                importSeries.MValueCount = mSeries.Anzahl == -1 ? "" : mSeries.Anzahl.ToString();
                // A row is preselected and marked new when the device flags the series as changed,
                // or when more values exist than were transferred. For example, Anzahl 10 with
                // AnzahlUebertragen 4 qualifies, while Anzahl -1 with an unchanged status does
                // not, because the count check needs Anzahl of at least 0.
                if (mSeries.MessprojektStatus == MPMessprojektStatus.msVeraendert || (mSeries.Anzahl >= 0 && mSeries.AnzahlUebertragen < mSeries.Anzahl))
                {
                    switch (mSeries.Datentyp)
                    {
                        case MPDatentyp.Datalogger:
                            importSeries.SelectedForImport = false;
                            break;
                        default:
                            importSeries.SelectedForImport = true;
                            break;
                    }

                    importSeries.IsNew = true;
                }
                else
                {
                    importSeries.SelectedForImport = false;
                    importSeries.IsNew = false;
                }

                importSeries.TypeId = (int)mSeries.Datentyp;
                importSeries.Type = mSeries.Datentyp == MPDatentyp.Datalogger ? Resources.TechnicalTerms.Datenlogger : Resources.TechnicalTerms.Linienmessung;
                importSeries.Name = mSeries.Name;
                importSeries.Date = mSeries.Zeit;

                if (mSeries.Datentyp != MPDatentyp.Datalogger)
                {
                    importSeries.Depth = mSeries.Messlaenge;
                    importSeries.StepLength = mSeries.Schrittlaenge;
                    importSeries.MeasuringSequence = mSeries.Messfolge;
                    importSeries.TurnoverType = mSeries.Umschlagtyp;
                    var nullMessung = "";

                    // Only a line measurement program gets a zero-measurement text. Other types,
                    // and the default case, leave it empty.
                    if (mSeries.Datentyp == MPDatentyp.Linienmessprogramm)
                    {
                        switch (mSeries.Nullmessung)
                        {
                            case MPNullmessung.nmBeginn:
                                nullMessung = Resources.TechnicalTerms.nmBeginn;
                                break;
                            case MPNullmessung.nmEnde:
                                nullMessung = Resources.TechnicalTerms.nmEnde;
                                break;
                            case MPNullmessung.nmBeginnEnde:
                                nullMessung = Resources.TechnicalTerms.nmBeginnEnde;
                                break;

                            default:
                                break;
                        }
                    }

                    importSeries.ZeroMeasurement = nullMessung;
                }

                ImportMSeries.Add(importSeries);
            }
        }

        /// <summary>
        /// Returns the level whose non-empty prefix starts the series name and is the longest such
        /// prefix. For example, prefixes "A" and "AB" with the name "AB12" yield "AB". On equal
        /// lengths the first level found is kept because the comparison is strict, and the result
        /// is null when no prefix matches.
        /// </summary>
        private MLevel GetMLevelByPrefix(string mSeriesName)
        {
            MLevel nearestMLevel = null;
            foreach (var mLevelWithPrefix in MLevels.Where(x => !string.IsNullOrEmpty(x.Praefix)))
            {
                if (mSeriesName.StartsWith(mLevelWithPrefix.Praefix))
                {
                    if (nearestMLevel == null || mLevelWithPrefix.Praefix.Length > nearestMLevel.Praefix.Length)
                    {
                        nearestMLevel = mLevelWithPrefix;
                    }
                }
            }
            return nearestMLevel;
        }
        #endregion

        #region properties

        /// <summary>
        /// Replacing the collection raises a change notification; changes inside the collection are
        /// reported by the collection itself.
        /// </summary>
        public ObservableCollection<MLevel> MLevels
        {
            get => _mLevels;
            set
            {
                if (_mLevels == value)
                {
                    return;
                }
                _mLevels = value;
                OnPropertyChanged(nameof(MLevels));
            }
        }
        private RelayCommand _selectAll;

        /// <summary>
        /// Sets the flag on every row, including rows that Init left unselected.
        /// </summary>
        public RelayCommand CommandSelectAll
        {
            get => _selectAll ?? (_selectAll = new RelayCommand(
                () =>
                {
                    foreach (var importMSeries in ImportMSeries)
                    {
                        importMSeries.SelectedForImport = true;
                    }
                },
                () => true));
        }

        private RelayCommand _deselectAll;

        public RelayCommand CommandDeselectAll
        {
            get => _deselectAll ?? (_deselectAll = new RelayCommand(
                () =>
                {
                    foreach (var importMSeries in ImportMSeries)
                    {
                        importMSeries.SelectedForImport = false;
                    }
                },
                () => true));
        }


        private bool _syncNeeded;
        public bool SyncNeeded
        {
            get => _syncNeeded;
            set
            {
                if (_syncNeeded == value)
                {
                    return;
                }

                _syncNeeded = value;
                OnPropertyChanged(nameof(SyncNeeded));
            }
        }

        private RelayCommand _import;
        public RelayCommand CommandImport
        {
            get => _import ?? (_import = new RelayCommand(ExecuteCommandImport, CanExecuteCommandImport));
        }

        /// <summary>
        /// Runs as async void from the command. It needs at least one selected row; otherwise it
        /// sends an error notification and does nothing else.
        /// </summary>
        private async void ExecuteCommandImport()
        {
            if (!ImportMSeries.Any(x => x.SelectedForImport))
            {
                _messenger.Send(new UserNotificationMessage
                                {
                                    Type = NotificationType.Error,
                                    Message = $"Keine Messungen ausgewählt!"
                });
                return;
            }

            var newMSerieses = new List<SELDANOR.Drivers.Messprojekt>();
            // Walks the device series in ReadoutData and finds each one's row by the keys this
            // device supports. Both project and level support match on project, level and name;
            // level support alone matches on level and name; otherwise only the name is used, so
            // two series with the same name both match the first such row.
            for (var i = 0; i < ReadoutData.Messprojekte.Length; i++)
            {
                var ms = ReadoutData.Messprojekte[i];
                MSeries.ImportMSeriesViewModel importMSeries;
                if (ReadoutData.ProjektUnterstuetzung && ReadoutData.Messpegelunterstuetzung)
                {
                    importMSeries = ImportMSeries.FirstOrDefault(x => x.ProjectName == ms.ProjektName && x.MLevelName == ms.MesspegelName && x.Name == ms.Name);
                }
                else if (ReadoutData.Messpegelunterstuetzung)
                {
                    importMSeries = ImportMSeries.FirstOrDefault(x => x.MLevelName == ms.MesspegelName && x.Name == ms.Name);
                }
                else
                {
                    importMSeries = ImportMSeries.FirstOrDefault(x => x.Name == ms.Name);
                }

                if (importMSeries is null || !importMSeries.SelectedForImport)
                {
                    continue;
                }

                // Writes the user's project and level choice into the device series object itself,
                // so the change is also visible through ReadoutData.
                ms.ProjektName = importMSeries.ProjectName;
                ms.MesspegelName = importMSeries.MLevelName;
                newMSerieses.Add(ms);
            }

            // The overlay stays up through the readout and the delay that follows, and is hidden
            // on both the success path and the failure path.
            _messageBox.SetOverlayVisible(true);
            var result = await _driverService.ReadoutAsync(_observableCompanyCollection.SelectedItem.GlobalId, ReadoutData, newMSerieses.ToArray());
            if (result)
            {
                // On success the page flags that a sync is needed, shows the finished title for
                // two seconds and navigates back. On failure the error title shows for five
                // seconds and the page stays open.
                SyncNeeded = true;
                _messageBox.SetOverlayTitle(Resources.AppResources.ImportFinished);
                await Task.Delay(2000);
                NinjectKernel.GetStandardKernel().Get<MainViewModel>().CommandGoBack.Execute(null);
            }
            else
            {
                _messageBox.SetOverlayTitle(Resources.AppResources.ImportFinishedWithErrors);
                await Task.Delay(5000);
            }

            _messageBox.SetOverlayVisible(false);
        }

        private bool CanExecuteCommandImport()
        {
            return true;
        }

        /// <summary>
        /// Reads through to ReadoutData, which is null until Init runs.
        /// </summary>
        public DateTime ComputerTime { get => ReadoutData.Computerzeit; }
        public DateTime DeviceTime { get => ReadoutData.Messanlagezeit; }
        /// <summary>
        /// The setter writes straight into ReadoutData, so the choice travels with that object into
        /// ReadoutAsync.
        /// </summary>
        public bool SyncTimeEnabled
        {
            get => ReadoutData.SyncDeviceClockEnabled;
            set
            {
                if (ReadoutData.SyncDeviceClockEnabled == value)
                {
                    return;
                }

                ReadoutData.SyncDeviceClockEnabled = value;
                OnPropertyChanged(nameof(SyncTimeEnabled));
            }
        }
        public bool SyncTime
        {
            get => ReadoutData.SyncDeviceClock;
            set
            {
                if (ReadoutData.SyncDeviceClock == value)
                {
                    return;
                }

                ReadoutData.SyncDeviceClock = value;
                OnPropertyChanged(nameof(SyncTime));
            }
        }

        public bool MLevelIsUnknown
        {
            get => _mLevelIsUnknown;
            set
            {
                if (value == _mLevelIsUnknown)
                {
                    return;
                }
                _mLevelIsUnknown = value;
                OnPropertyChanged(nameof(MLevelIsUnknown));
            }
        }
        #endregion
    }
}
