/*
 * Wraps one stored measuring level (an MLevel business object) for the UI and offers commands to
 * open its measuring series, export it as XML, edit it and remove it. The editable properties
 * write straight into BusinessObject and set Edited only when the stored value really changes. The
 * commands use the shared ObservableMLevelCollection from the Ninject kernel for the company and
 * project ids, the current selection, loading and deletion. Navigation goes through the kernel's
 * MainViewModel. When loading a series list fails, Error is set, and the edit and remove commands
 * then report that they cannot run.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Abstract;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.App.ViewModels.MSeries;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.Resources;
using Ninject;
using static BRADENO.BusinessObjects.NinjectKernel;
using RelayCommand = CommunityToolkit.Mvvm.Input.RelayCommand;

namespace BRADENO.App.ViewModels.MLevels
{
    /// <summary>
    /// View model for one measuring point; Orientation, Praefix and the diameters write through to
    /// BusinessObject and set Edited only when the value really changes.
    /// </summary>
    public class MLevelViewModel : ViewModelBase<MLevel>, ILannelioObject, IComparable, ISelectable, IDisposable
    {
        public override string ToString()
        {
            return $"MLevelViewModel {GlobalId}";
        }

        /// <summary>
        /// The messenger is taken from the kernel when the instance is created, and Dispose removes
        /// every registration this instance holds on it.
        /// </summary>
        private readonly IMessenger _messenger = GetStandardKernel().Get<IMessenger>();

        public MLevelViewModel()
        { }

        public void Dispose()
        {
            _messenger.UnregisterAll(this);
        }

        /// <summary>
        /// The kernel is asked again on each access and nothing is cached here, so this and
        /// MainViewModel always return whatever instance the kernel currently hands out.
        /// </summary>
        public ObservableMLevelCollection GlobalMLevelCollection => GetStandardKernel().Get<ObservableMLevelCollection>();

        public MainViewModel MainViewModel => GetStandardKernel().Get<MainViewModel>();

      
        /// <summary>
        /// The UI works with a position in OrientationOptions rather than the stored orientation
        /// value, and GetIndex and GetValue convert between the two in both directions.
        /// </summary>
        public int Orientation
        {
            get => OrientationOptions.GetIndex(BusinessObject.Orientation);
            set
            {
                // Comparing indexes means that choosing the option already shown returns early, so
                // neither Edited nor PropertyChanged fires.
                if (OrientationOptions.GetIndex(BusinessObject.Orientation) == value)
                    return;
                BusinessObject.Orientation = OrientationOptions.GetValue(value);
                Edited = true;
                OnPropertyChanged();
            }
        }

        public string Praefix
        {
            get => BusinessObject.Praefix;
            set
            {
                if (BusinessObject.Praefix == value)
                    return;
                BusinessObject.Praefix = value;
                Edited = true;
                OnPropertyChanged();
            }
        }

        public double NominalBoreDiameter
        {
            get => BusinessObject.NominalBoreDiameter;
            set
            {
                // The diameters are compared with a tolerance of 0.001. Changing 12.0 to 12.0005
                // differs by 0.0005 and is ignored, while changing 12.0 to 12.002 is stored and
                // marks the item as edited.
                if ((Math.Abs(BusinessObject.NominalBoreDiameter - value) < 0.001))
                    return;
                BusinessObject.NominalBoreDiameter = value;
                Edited = true;
                OnPropertyChanged();
            }
        }

        public double CalibrationDiameter
        {
            get => BusinessObject.CalibrationDiameter;
            set
            {
                if ((Math.Abs(BusinessObject.CalibrationDiameter - value) < 0.001))
                    return;
                BusinessObject.CalibrationDiameter = value;
                Edited = true;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Compares current second object with given object
        /// </summary>
        public int CompareTo(object obj)
        {
            // A null argument also fails this pattern match, so null throws ArgumentException as
            // well.
            if (!(obj is MLevelViewModel otherObject))
                throw new ArgumentException("Object is not MLevelViewModel");

            // The order is by Name, ordinal and ignoring case, so "abc" sorts before "ABD" and
            // "Level" equals "level".
            return string.Compare(Name, otherObject.Name, StringComparison.OrdinalIgnoreCase);
        }

        private RelayCommand _selectMSeries;
        public RelayCommand CommandSelectMSeries => _selectMSeries ??= new RelayCommand(ExecuteCommandSelectMSeries, CanExecuteCommandSelectMSeries);

        private void ExecuteCommandSelectMSeries()
        {
            // The level is selected before the series list is built, so the collection's selection
            // points at the level being opened.
            GlobalMLevelCollection.SelectedItem = this;
            var newVm = GetStandardKernel().Get<MSeriesListViewModel>();
            // The series collection is scoped to this level through the company and project ids,
            // this GlobalId and this Name, and navigation happens only if it initializes
            // successfully.
            if (newVm.GlobalMSeriesCollection.Initialize(GlobalMLevelCollection.CompanyGlobalId, GlobalMLevelCollection.ProjectGlobalId, GlobalId, Name))
                 MainViewModel.NavigateTo(newVm);
            else
            {
                // Setting Error makes CanExecuteCommandEditMLevel and
                // CanExecuteCommandRemoveMLevel return false from then on.
                Error = true;
                ErrorMessage = "Can't read items!";
            }
        }

        private bool CanExecuteCommandSelectMSeries()
        {
            return true;
        }


        private RelayCommand _exportMLevelAsXml;
        public RelayCommand CommandExportMLevelAsXml => _exportMLevelAsXml ??= new RelayCommand(ExecuteCommandExportMLevelAsXml, CanExecuteCommandExportMLevelAsXml);

        /// <summary>
        /// This returns the default directory unchanged, so the export goes to the export service's
        /// directory for the current company and project.
        /// </summary>
        private string SelectExportFolder(string defaultDir)
        {
            return defaultDir;
        }

        private void ExecuteCommandExportMLevelAsXml()
        {
            var exportservice = GetStandardKernel().Get<IExportService>();
            var exportDir = exportservice.GetExportDir(GlobalMLevelCollection.CompanyGlobalId, GlobalMLevelCollection.ProjectGlobalId);
            var exportPath = SelectExportFolder(exportDir);
            // A null or empty directory skips the export without any message.
            if (exportPath is not null && exportPath.Length > 0)
            {                
               GetStandardKernel().Get<IExportService>().ExportXml(BusinessObject, exportPath, true);
            }
        }

        private bool CanExecuteCommandExportMLevelAsXml()
        {
            return true;
        }

        private RelayCommand _editMLevel;
        public RelayCommand CommandEditMLevel => _editMLevel ??= new RelayCommand(ExecuteCommandEditMLevel, CanExecuteCommandEditMLevel);

        private void ExecuteCommandEditMLevel()
        {
            // The kernel-supplied instance is refreshed from the data service by this GlobalId,
            // but the edit view model is built around this instance.
            var mLevelEditVm = GetStandardKernel().Get<MLevelViewModel>();
            GlobalMLevelCollection.Load(GlobalId, mLevelEditVm);
            var viewModel = new EditMLevelViewModel(this);
            MainViewModel.NavigateTo(viewModel);
        }

        private bool CanExecuteCommandEditMLevel()
        {
            if (Error)
                return false;
            return true;
        }

        
        private RelayCommand _removeMLevel;
        public RelayCommand CommandRemoveMLevel => _removeMLevel ??= new RelayCommand(ExecuteCommandRemoveMLevel, CanExecuteCommandRemoveMLevel);

        private async void ExecuteCommandRemoveMLevel()
        {
            var messageDialogService = GetStandardKernel().Get<IMessageBox>();

            // The confirmation text puts this level's Name into a resource template, and any
            // answer other than Affirmative leaves the level in place.
            var result = await messageDialogService.ShowDialogAsync(string.Format(UserNotifications.MesspegelLoeschen, Name),
                NotificationType.Warning, DialogType.YesNo);
            if (result != MessageDialogResult.Affirmative)
                return;
            // Deletion goes through the collection, which passes this GlobalId to the data service
            // under the collection's company and project.
            GlobalMLevelCollection.Remove(this);
        }

        private bool CanExecuteCommandRemoveMLevel()
        {
            if (Error)
                return false;
            return true;
        }

    }
}
