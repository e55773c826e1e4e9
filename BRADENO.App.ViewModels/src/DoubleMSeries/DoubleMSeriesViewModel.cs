/*
 * Wraps a double measurement series (a business object holding MSeries1 and MSeries2) for display
 * and user commands. Most properties read straight from the business object, while
 * MeasurementState, the visibility flags and the export check combine the states and dates of both
 * series. ShowMValues rebuilds MValuesTable on the dispatcher: it adds a header row, then
 * UpdateMValues adds one row per step with running coordinates for each series and the computed
 * midpoint, angle and chord length. Shared collections, the main view model and the message box
 * are resolved from the Ninject kernel. The continue commands prepare the level and series
 * selections before starting a measurement.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using CommunityToolkit.Mvvm.Input;
using BRADENO.App.ViewModels.DoubleMSeries;
using BRADENO.App.ViewModels.MSeries;
using BRADENO.App.ViewModels.MLevels;
using BRADENO.App.ViewModels.Projects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Table;
using BRADENO.BusinessObjects.Abstract;
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.Resources;
using BRADENO.BusinessObjects.Messages;
using BRADENO.App.ViewModels.VertTunnel;
using SELDANOR.Drivers;
using NLog;

namespace BRADENO.App.ViewModels.DoubleMSeries
{
    public class DoubleMSeriesViewModel : ViewModelBase<BusinessObjects.DoubleMSeries>, ILannelioObject, IComparable, ISelectable, IDisposable
    {
        private readonly IDispatcher _dispatcher;
        /// <summary>
        /// Holds whichever tunnel was selected when this instance was built; a later change of
        /// selection is not seen by StartExportVisibility or Dispose.
        /// </summary>
        private readonly VertTunnelViewModel VertTunnelViewModel;
        /// <summary>
        /// Backing field for CurrentTableRowIndex; starts at 0.
        /// </summary>
        private int _currentTableRowIndex;
        /// <summary>
        /// Used only by the two continue commands, to log when a measurement cannot be started.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger("DoubleMSeriesViewModel");

        /// <summary>
        /// Resolved from the kernel on each access rather than cached in a field; the three
        /// collection properties below work the same way.
        /// </summary>
        public MainViewModel MainViewModel
        {
            get { return NinjectKernel.GetStandardKernel().Get<MainViewModel>(); }
        }

        private ObservableProjectCollection ProjectCollection
        {
            get { return NinjectKernel.GetStandardKernel().Get<ObservableProjectCollection>(); }
        }

        private ObservableMLevelCollection MLevelCollection
        {
            get { return NinjectKernel.GetStandardKernel().Get<ObservableMLevelCollection>(); }
        }

        private ObservableMSeriesCollection MSeriesCollection
        {
            get { return NinjectKernel.GetStandardKernel().Get<ObservableMSeriesCollection>(); }
        }

        /// <summary>
        /// Unlike the properties above, this is resolved once, when the instance is created.
        /// </summary>
        public ObservableDoubleMSeriesCollection GlobalDoubleMSeriesCollection { get; } = NinjectKernel.GetStandardKernel().Get<ObservableDoubleMSeriesCollection>();
        /// <summary>
        /// ShowMValues clears and refills this: one header row, then one data row per step of
        /// MSeries1.
        /// </summary>
        public ObservableCollection<TableRow> MValuesTable { get; set; } = new ObservableCollection<TableRow>();

        public DoubleMSeriesViewModel(IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            // SelectedItem may be null here; Dispose allows for that with a null-conditional call.
            VertTunnelViewModel = NinjectKernel.GetStandardKernel().Get<ObservableVertTunnelCollection>().SelectedItem;
        }

        public override string ToString()
        {
            return $"DoubleMSeriesViewModel {GlobalId}";
        }

        /// <summary>
        /// The result is negated, so a later Date sorts before an earlier one and a sorted list
        /// runs newest first. A null or any other type throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            var sort = obj as DoubleMSeriesViewModel;
            if (sort == null)
                throw new ArgumentException("Object is not MSeriesViewModel");

            return -Date.CompareTo(sort.Date);
        }

        /// <summary>
        /// Uses reflection to raise a change for every public property of this type by name, then
        /// the parameterless base notification, so bindings to derived values such as the
        /// visibility flags refresh too.
        /// </summary>
        public override void OnPropertyChanged()
        {
            var Props = typeof(DoubleMSeriesViewModel).GetProperties();
            foreach (var prop in Props)
                base.OnPropertyChanged(prop.Name);
            base.OnPropertyChanged();
        }

        #region properties

        public double Depth
        {
            get
            {
                return BusinessObject.Depth;
            }
        }

        public string DepthAsString
        {
            get
            {
                // In a custom numeric format the letter m is copied literally, so 12.345 shows as
                // "12.35 m" with the current culture's decimal separator.
                return BusinessObject.Depth.ToString("0.00 " + "m");
            }
        }

        public DateTime Date
        {
            get => BusinessObject.Date;
            set 
            {
                // An unchanged value returns early, so Edited is set only on a real change.
                if (value == Date) 
                    return;
                BusinessObject.Date = value;
                Edited = true;
                OnPropertyChanged(nameof(Date));
            }  
        }

        public double StepLength
        {
            get
            {
                return BusinessObject.StepLength;
            }
            set
            {}
        }

        public int StepLengthMode
        {
            get
            {
                // Returns the position of the stored mode within StepLengthModeOptions, not the
                // enum value itself.
                return StepLengthModeOptions.GetIndex(BusinessObject.StepLengthMode);
            }
        }

        public string User
        {
            get
            {
                return BusinessObject.User;
            }
            set 
            {
                // Follows the same pattern as Date: no-op on an equal value, otherwise mark Edited
                // and notify.
                if (value == User)
                    return;
                BusinessObject.User = value;
                Edited = true;
                OnPropertyChanged(nameof(User));
            }
        }

        public int MeasuringSequence
        {
            get 
            {
                // Continuous runs always report sequence index 3, whatever MeasuringSequence is
                // stored.
                if (BusinessObject.StepLengthMode == BRADENO.BusinessObjects.Enums.StepLengthMode.Continuous)
                    return 3;
                // Returns the option index, which StateCurrentMeasurementRoundInfo turns back into
                // a sequence value.
                return MeasuringSequenceOptions.GetIndex(BusinessObject.MeasuringSequence);
            }
        }

        public string TurnoverString
        {
            get
            {
                var turnOverOption = TurnoverOptions.AllOptions.FirstOrDefault(x => x.Value == BusinessObject.TurnoverType);
                
                // Null when no option matches the stored TurnoverType.
                return turnOverOption?.Text;
            }
        }

        public MeasurementStates MeasurementState
        {
            get
            {
                // Takes the state with the larger numeric enum value of the two series. Both
                // MSeries1 and MSeries2 are dereferenced here.
                return (MeasurementStates)Math.Max((int)BusinessObject.MSeries1.MeasurementState, (int)BusinessObject.MSeries2.MeasurementState);
            }
        }

        public double StateCurrentDepth
        {
            get
            {
                return BusinessObject.StateCurrentDepth;
            }
        }

        public int StateCurrentMeasurementRound
        {
            get
            {
                return BusinessObject.StateCurrentMeasurementRound;
            }
            set
            {
                // Unlike Date and User, this setter does not set Edited. It also notifies the Info
                // string, because that string is derived from this value.
                if (value == BusinessObject.StateCurrentMeasurementRound)
                    return;

                BusinessObject.StateCurrentMeasurementRound = value;
                OnPropertyChanged(nameof(StateCurrentMeasurementRound));
                OnPropertyChanged(nameof(StateCurrentMeasurementRoundInfo));
            }
        }

        public string StateCurrentMeasurementRoundInfo
        {
            get
            {
                // Turns the MeasuringSequence index back into a sequence value to get the total
                // round count; in Continuous mode the index is always 3. For example, round 1 of a
                // two-round sequence shows "1 / 2".
                return StateCurrentMeasurementRound.ToString() + " / " + BusinessObjects.MSeries.DetermineNumberOfMeasuringRounds(MeasuringSequenceOptions.GetValue(MeasuringSequence)).ToString();
            }
        }

        #endregion

        #region M-Werte-Tabelle, etc.

        public void ShowMValues(BusinessObjects.MSeries mSeries1, BusinessObjects.MSeries mSeries2, double diameter)
        {
            // The whole rebuild runs inside the posted delegate, so MValuesTable is changed only
            // on the dispatcher's thread.
            _dispatcher.Post(() =>
            {
                // Clearing first makes a repeated call rebuild the table instead of appending a
                // second header.
                MValuesTable.Clear();

                // Kopfzeile
                var row = new TableRow();
                // The header has 13 columns: depth, X1 to Z1, X2 to Z2, midpoint X, Y and Z, α,
                // the measured MP1-MP2 length and the nominal length. UpdateMValues writes 13
                // cells per row in the same order.
                row.AddHeader(BRADENO.Resources.TechnicalTerms.Tiefe, "[m]");
                row.Add(new HeaderCell { DisplayString = "X1", Unit = "[m]" });
                row.Add(new HeaderCell { DisplayString = "Y1", Unit = "[m]" });
                row.Add(new HeaderCell { DisplayString = "Z1", Unit = "[m]" });

                row.Add(new HeaderCell { DisplayString = "X2", Unit = "[m]" });
                row.Add(new HeaderCell { DisplayString = "Y2", Unit = "[m]" });
                row.Add(new HeaderCell { DisplayString = "Z2", Unit = "[m]" });

                row.Add(new HeaderCell { DisplayString = "X", Unit = "[m]" });
                row.Add(new HeaderCell { DisplayString = "Y", Unit = "[m]" });
                row.Add(new HeaderCell { DisplayString = "Z", Unit = "[m]" });
                row.Add(new HeaderCell { DisplayString = "α", Unit = "[Grad]" });
                row.Add(new HeaderCell { DisplayString = "MP1-MP2", Unit = "[m]" });
                row.Add(new HeaderCell { DisplayString = TechnicalTerms.Sollwert, Unit = "[m]" });
                MValuesTable.Add(row);

                UpdateMValues(mSeries1, mSeries2, diameter);
            });
        }

        private void UpdateMValues(BusinessObjects.MSeries mSeries1, BusinessObjects.MSeries mSeries2, double diameter)
        {
            // If either series is null, the table keeps only its header row.
            if (mSeries1 == null || mSeries2 == null) return;

            // جمع مقادیر
            double xAccum = 0;
            double yAccum = 0;
            double zAccum = 0;
            double xAccumPlane2 = 0;
            double yAccumPlane2 = 0;
            double zAccumPlane2 = 0;

            // Rows are paired by index, not by depth, so mSeries2.MValues must have at least as
            // many rows as mSeries1.MValues.
            for (int i = 0; i < mSeries1.MValues.Count; i++)
            {
                var mValueRow = mSeries1.MValues[i];
                var mValueRow2 = mSeries2.MValues[i];

                var tableRow = new TableRow();
                // Tiefe
                tableRow.Add(new DataCell(mValueRow.Depth.ToString("0.0")));

                // X-Wert
                int signDisplacement = -1;
                // Each row shows a running sum, not the step value. For example, step values 0.002
                // and 0.003 give -0.002 and then -0.005, because the sign factor is -1.
                double xValue = CalcMeanValue(mSeries1, mValueRow, Sensortyp.X);
                xAccum += signDisplacement * xValue;
                tableRow.AddData(xAccum.ToString("0.000"));

                // Y-Wert
                int signInclivation = -1; // alte Grades umgedregt wegen Messungen im Tunnel, sonst wäre 1
                double yValue = CalcMeanValue(mSeries1, mValueRow, Sensortyp.Y);
                yAccum += signInclivation * yValue;
                tableRow.AddData(yAccum.ToString("0.000"));

                // Z-Wert
                zAccum += mSeries1.StepLength * Math.Sqrt(1 - xValue * xValue - yValue * yValue);
                tableRow.AddData(zAccum.ToString("0.000"));

                // X-Wert(2)
                double xValuePlane2 = CalcMeanValue(mSeries2, mValueRow2, Sensortyp.X);
                xAccumPlane2 += signDisplacement * xValuePlane2;
                tableRow.AddData(xAccumPlane2.ToString("0.000"));

                // Y-Wert(2)
                double yValuePlane2 = CalcMeanValue(mSeries2, mValueRow2, Sensortyp.Y);
                yAccumPlane2 += signInclivation * yValuePlane2;
                tableRow.AddData(yAccumPlane2.ToString("0.000"));

                // Z-Wert(2)
                zAccumPlane2 += mSeries2.StepLength * Math.Sqrt(1 - xValuePlane2 * xValuePlane2 - yValuePlane2 * yValuePlane2);
                tableRow.AddData(zAccumPlane2.ToString("0.000"));

                // Mittelpunkt der DO-Messreihen
                CalcMittelpunkt(mValueRow.Depth, diameter, xAccum, yAccum, zAccum, xAccumPlane2, yAccumPlane2, zAccumPlane2, out double x, out double y, out double z, out double alpha, out double IstLenMP1MP2, out double SollLenMP1MP2);

                // The last six cells come from CalcMittelpunkt and use the same accumulated values
                // as the cells to their left.
                tableRow.AddData(x.ToString("0.000"));
                tableRow.AddData(y.ToString("0.000"));
                tableRow.AddData(z.ToString("0.000"));
                tableRow.AddData(alpha.ToString("0.000"));
                tableRow.AddData(IstLenMP1MP2.ToString("0.000"));
                // The nominal length is wrapped in parentheses to set it apart from the measured
                // length in the previous column.
                tableRow.AddData("(" + SollLenMP1MP2.ToString("0.000") + ")");

                MValuesTable.Add(tableRow);
            }
        }

        /// <summary>
        /// For a two-round sequence, averages rounds 1 and 2 and scales by StepLength. Any other
        /// round count returns the round-1 value unscaled.
        /// </summary>
        private double CalcMeanValue(BusinessObjects.MSeries MSeries, MValueRow MValueRow, Sensortyp Sensortyp)
        {
            double dValue = 0;
            if (BusinessObjects.MSeries.DetermineNumberOfMeasuringRounds(MSeries.MeasuringSequence) == 2)
            {
                double value1, value2, sign2;
                MValueRow.GetValue(1, Sensortyp, out value1);

                MValueRow.GetValue(2, Sensortyp, out value2);
                // No turnover adds round 2; both 180° turnover types subtract it. Any other type
                // zeroes it, which leaves half of round 1. For example, 180° with v1 0.010, v2
                // −0.008 and StepLength 0.5 gives (0.010 + 0.008) / 2 × 0.5 = 0.0045.
                switch (MSeries.TurnoverType)
                {
                    case MPUmschlagtyp.usKeiner:
                        sign2 = 1;
                        break;
                    case MPUmschlagtyp.us180Grad:
                    case MPUmschlagtyp.us180GradSchrittw:
                        sign2 = -1;
                        break;
                    default:
                        sign2 = 0;
                        break;
                }
                return (value1 + sign2 * value2) / 2 * MSeries.StepLength;
            }
            MValueRow.GetValue(1, Sensortyp, out dValue);
            return dValue;
        }

        /// <summary>
        /// Series 1 is placed at (r, 0) and series 2 at (0, r), 90° apart on a circle of radius
        /// Diameter/2, each shifted by its accumulated displacement. The centre is the chord
        /// midpoint moved back by the perpendicular (oy, h).
        /// </summary>
        private void CalcMittelpunkt(double Depth, double Diameter, double XI1, double YI, double ZI, double XII, double YII, double ZII,
            out double X, out double Y, out double Z, out double alpha, out double IstLenMP1MP2, out double SollLenMP1MP2)
        {
            double r = Diameter / 2;

            var x1 = r + XI1;
            var y1 = YI;
            var z1 = ZI;
            var x2 = XII;
            var y2 = r + YII;
            var z2 = ZII;

            var x = (x1 + x2) / 2;
            var y = (y1 + y2) / 2;
            var z = (z1 + z2) / 2;
            var deltax = x2 - x1;
            var deltay = y2 - y1;
            // h is the perpendicular component of the distance r/√2 from chord midpoint to centre.
            // If deltax is 0, the division gives Infinity or NaN, and X ends up NaN.
            var h = Math.Sqrt(2) / 2 * r / Math.Sqrt((deltay * deltay) / (deltax * deltax) + 1);

            var oy = -deltay * h / deltax;
            // Worked case with no displacement: x1 = r, y1 = 0, x2 = 0, y2 = r gives h = 0.5r and
            // oy = 0.5r. The midpoint is (0.5r, 0.5r), so X = 0 and Y = 0, which is the origin.
            X = x - oy;
            Y = y - h;
            Z = z;

            var x11 = r;
            var y11 = 0;
            var x12 = 0;
            var y12 = r;

            // MM is the undisplaced chord midpoint (r/2, r/2), used as the reference direction for
            // the angle.
            var MMx = (x11 + x12) / 2 - 0;
            var MMy = (y11 + y12) / 2 - 0;

            var radMP1MP2 = 1 / Math.Sqrt(2) * r;

            var lengthP0MM = Math.Sqrt(oy * oy + h * h);
            // This is the cosine between (oy, h) and MM, both of nominal length r/√2. In the
            // undisplaced case it is exactly 1, so alpha is 0.
            var cosAlpha1 = (MMx * oy + MMy * h) / radMP1MP2 / lengthP0MM;

            // Rounding can push the cosine slightly past ±1, where Math.Acos would return NaN;
            // clamping avoids that.
            if (cosAlpha1 > 1) cosAlpha1 = 1;
            if (cosAlpha1 < -1) cosAlpha1 = -1;

            alpha = Math.Acos(cosAlpha1);

            var x1S = 1d;
            var y1S = -MMx / MMy;

            // (1, −MMx/MMy) is perpendicular to MM, so the sign of this dot product tells which
            // side of MM the offset lies on. A result of zero or more makes the angle negative.
            if (x1S * oy + y1S * h >= 0)
                alpha = -alpha;

            // Converts radians to degrees; for example, π/4 becomes 45.
            alpha = alpha / 2 / Math.PI * 360;

            IstLenMP1MP2 = Math.Sqrt(Math.Pow((x1 - x2), 2) + Math.Pow((y1 - y2), 2) + Math.Pow((z1 - z2), 2));

            // The nominal chord between points 90° apart is r√2. A diameter of 1 gives about
            // 0.707, the same value IstLenMP1MP2 has with no displacement.
            SollLenMP1MP2 = Math.Sqrt(2 * Math.Pow((Diameter / 2), 2));

        }

        public int CurrentTableRowIndex
        {
            get
            {
                return _currentTableRowIndex;
            }
            set
            {
                // Notifies only on a real change.
                if (_currentTableRowIndex == value)
                    return;

                _currentTableRowIndex = value;
                OnPropertyChanged(nameof(CurrentTableRowIndex));
            }
        }
        #endregion

        #region CommandEditDoubleMSeries

        private RelayCommand _editDoubleMSeries;
        public RelayCommand CommandEditDoubleMSeries
        {
            get
            {
                // The command is created on first access and then reused. With CommunityToolkit
                // RelayCommand, the can-execute state is re-queried only when
                // NotifyCanExecuteChanged is called.
                return _editDoubleMSeries ?? (_editDoubleMSeries = new RelayCommand(ExecuteCommandEditDoubleMSeries, CanExecuteCommandEditDoubleMSeries));
            }
        }

        private void ExecuteCommandEditDoubleMSeries()
        {
            // Marks this item selected before handing it to the create view model, which gets this
            // instance itself.
            IsSelected = true;
            var editView = new CreateDoubleMSeriesViewModel(this);
            MainViewModel.NavigateTo(editView);
        }

        private bool CanExecuteCommandEditDoubleMSeries()
        {
            // Both the edit and remove commands are blocked only by Error.
            if (Error)
                return false;

            return true;
        }

        #endregion

        #region CommandRemoveDoubleMSeries

        private RelayCommand _removeDoubleMSeries;
        public RelayCommand CommandRemoveDoubleMSeries
        {
            get
            {
                return _removeDoubleMSeries ?? (_removeDoubleMSeries = new RelayCommand(ExecuteCommandRemoveDoubleMSeries, CanExecuteCommandRemoveDoubleMSeries));
            }
        }

        /// <summary>
        /// Because this handler is async void, an exception after the await cannot reach the
        /// command's caller. A null name of series 1 is shown as an empty string in the prompt.
        /// </summary>
        private async void ExecuteCommandRemoveDoubleMSeries()
        {
            var mSeries1 = BusinessObject.MSeries1;
            var mSeries2 = BusinessObject.MSeries2;

            if (await NinjectKernel.GetStandardKernel().Get<IMessageBox>().ShowDialogAsync(string.Format(UserNotifications.MessreihenLoeschen, mSeries1.Name ?? ""), NotificationType.Warning, DialogType.YesNo)  == MessageDialogResult.Affirmative)
            {
                // Each series is wrapped in a newly resolved MSeriesViewModel so it can be passed
                // to MSeriesCollection.Remove.
                var mSeriesViewModel1 = NinjectKernel.GetStandardKernel().Get<MSeriesViewModel>();
                mSeriesViewModel1.BusinessObject = mSeries1;
                var mSeriesViewModel2 = NinjectKernel.GetStandardKernel().Get<MSeriesViewModel>();
                mSeriesViewModel2.BusinessObject = mSeries2;
                
                // Initialize is called again before each Remove, with that series' own company,
                // project and level. Afterwards the collection stays loaded for series 2's level.
                MSeriesCollection.Initialize(mSeriesViewModel1.BusinessObject.CompanyGlobalId, mSeriesViewModel1.BusinessObject.ProjectGlobalId, mSeriesViewModel1.BusinessObject.MLevelGlobalId, "");
                MSeriesCollection.Remove(mSeriesViewModel1);

                MSeriesCollection.Initialize(mSeriesViewModel2.BusinessObject.CompanyGlobalId, mSeriesViewModel2.BusinessObject.ProjectGlobalId, mSeriesViewModel2.BusinessObject.MLevelGlobalId, "");
                MSeriesCollection.Remove(mSeriesViewModel2);

                // This wrapper is removed from the global list only after both series have been
                // removed.
                GlobalDoubleMSeriesCollection.Remove(this);
            }
        }

        private bool CanExecuteCommandRemoveDoubleMSeries()
        {
            if (Error)
                return false;

            return true;
        }

        #endregion


        #region CommandShowDoubleMSeries

        private RelayCommand _showDoubleMSeries;
        public RelayCommand CommandShowDoubleMSeries
        {
            get
            {
                return _showDoubleMSeries ?? (_showDoubleMSeries = new RelayCommand(ExecuteCommandShowDoubleMSeries, CanExecuteCommandShowDoubleMSeries));
            }
        }

        private async void ExecuteCommandShowDoubleMSeries()
        {
            // Passes this instance to the edit view model and navigates there; nothing is awaited.
            var editView = new EditDoubleMSeriesViewModel(this);
            MainViewModel.NavigateTo(editView);
        }

        /// <summary>
        /// Viewing is allowed only when the combined state is Complete.
        /// </summary>
        private bool CanExecuteCommandShowDoubleMSeries()
        {
            if (MeasurementState != MeasurementStates.Complete)
                return false;

            if (Error)
                return false;

            return true;
        }

        #endregion



        #region CommandContinueMSeries1

        private RelayCommand _continueMSeries1;
        public RelayCommand CommandContinueMSeries1
        {
            get
            {
                return _continueMSeries1 ?? (_continueMSeries1 = new RelayCommand(ExecuteCommandContinueMSeries1, CanExecuteCommandContinueMSeries1));
            }
        }

        /// <summary>
        /// Prepares the same state that a manual navigation would: the level list is loaded for the
        /// project and the series' level selected, then the series list is loaded and the series
        /// selected. First throws InvalidOperationException if the level or series is not found.
        /// </summary>
        private void ExecuteCommandContinueMSeries1()
        {
            var mSeries = BusinessObject.MSeries1;
            var mSeriesViewModel = NinjectKernel.GetStandardKernel().Get<MSeriesViewModel>();
            mSeriesViewModel.BusinessObject = mSeries;
            // The wrapper is registered for series messages before the measurement can start.
            mSeriesViewModel.RegisterForMSeriesMessages();
            var project = ProjectCollection.GetItemFromCollection(mSeries.ProjectGlobalId);
            MLevelCollection.Initialize(mSeries.CompanyGlobalId, project.GlobalId, project.Name);
            MLevelCollection.SelectedItem = MLevelCollection.First(x => x.GlobalId == mSeries.MLevelGlobalId);
            MSeriesCollection.Initialize(mSeries.CompanyGlobalId, mSeries.ProjectGlobalId, mSeries.MLevelGlobalId, "");
            MSeriesCollection.SelectedItem = MSeriesCollection.First(x => x.GlobalId == mSeries.GlobalId);
            var editView = new EditMSeriesViewModel(mSeriesViewModel);

            // The wizard flag is set before the measure attempt and is not reset on the fallback
            // path that only navigates.
            MainViewModel.MeasuringWithHkVerticalWizard = true;
            if (editView.CommandMeasure.CanExecute(null))
                editView.CommandMeasure.Execute(null);
            else
            {
                _logger.Error("Could not start measurement - navigation to edit mseries view instead.");
                MainViewModel.NavigateTo(editView);
            }
        }

        private bool CanExecuteCommandContinueMSeries1()
        {
            // Only a null series blocks this command; its measurement state is not checked here.
            if (BusinessObject.MSeries1 == null)
                return false;

            if (Error)
                return false;

            return true;
        }

        #endregion

        #region CommandContinueMSeries2

        private RelayCommand _continueMSeries2;
        public RelayCommand CommandContinueMSeries2
        {
            get
            {
                return _continueMSeries2 ?? (_continueMSeries2 = new RelayCommand(ExecuteCommandContinueMSeries2, CanExecuteCommandContinueMSeries2));
            }
        }

        /// <summary>
        /// Mirrors the series 1 command step for step, using MSeries2.
        /// </summary>
        private void ExecuteCommandContinueMSeries2()
        {
            var mSeries = BusinessObject.MSeries2;
            var mSeriesViewModel = NinjectKernel.GetStandardKernel().Get<MSeriesViewModel>();
            mSeriesViewModel.BusinessObject = mSeries;
            mSeriesViewModel.RegisterForMSeriesMessages();
            var project = ProjectCollection.GetItemFromCollection(mSeries.ProjectGlobalId);
            MLevelCollection.Initialize(mSeries.CompanyGlobalId, project.GlobalId, project.Name);
            MLevelCollection.SelectedItem = MLevelCollection.First(x => x.GlobalId == mSeries.MLevelGlobalId);
            MSeriesCollection.Initialize(mSeries.CompanyGlobalId, mSeries.ProjectGlobalId, mSeries.MLevelGlobalId, "");
            MSeriesCollection.SelectedItem = MSeriesCollection.First(x => x.GlobalId == mSeries.GlobalId);
            var editView = new EditMSeriesViewModel(mSeriesViewModel);

            MainViewModel.MeasuringWithHkVerticalWizard = true;
            if (editView.CommandMeasure.CanExecute(null))
                editView.CommandMeasure.Execute(null);
            else
            {
                _logger.Error("Could not start measurement - navigation to edit mseries view instead.");
                MainViewModel.NavigateTo(editView);
            }
        }

        private bool CanExecuteCommandContinueMSeries2()
        {
            if (BusinessObject.MSeries2 == null)
                return false;

            if (Error)
                return false;

            return true;
        }

        #endregion

        #region Binding

        /// <summary>
        /// True until series 1 is Complete. The series 2 flag needs series 1 Complete, so the two
        /// flags are never true at the same time.
        /// </summary>
        public bool MSeries1MeasurementStateVisibility
        {
            get
            {
                if (BusinessObject.MSeries1.MeasurementState != MeasurementStates.Complete)
                    return true; 
                return false;
            }
        }

        public bool MSeries2MeasurementStateVisibility
        {
            get
            {
                if (BusinessObject.MSeries1.MeasurementState == MeasurementStates.Complete && BusinessObject.MSeries2.MeasurementState != MeasurementStates.Complete)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Both series must be Complete and both dates strictly later than the tunnel's last export
        /// date; an equal date gives false. This reads the tunnel captured in the constructor.
        /// </summary>
        public bool StartExportVisibility
        {
            get
            {
                if (BusinessObject.MSeries1.MeasurementState == MeasurementStates.Complete &&
                    BusinessObject.MSeries2.MeasurementState == MeasurementStates.Complete &&
                    BusinessObject.MSeries1.Date > VertTunnelViewModel.LastExportedMSeriesDate &&
                    BusinessObject.MSeries2.Date > VertTunnelViewModel.LastExportedMSeriesDate)
                    return true;
                return false;
            }
        }

        #endregion

        public void Dispose()
        {
            // Disposes the tunnel view model captured at construction; when none was selected
            // then, this does nothing.
            VertTunnelViewModel?.Dispose();
        }
    }
}
