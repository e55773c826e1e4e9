/*
 * Wraps one measurement-series business object for data binding, and adds tables, chart data and
 * commands around it. Setters write straight into BusinessObject, set Edited and raise change
 * events. Save then adjusts the State fields to fit the step length mode and measurement state,
 * and hands the object to the shared GlobalMSeriesCollection. CreateTable builds a value table and
 * a difference table against PreviousMSeries, and every change to those collections is posted
 * through the dispatcher. After GlobalId is set, RegisterForMSeriesMessages makes messenger
 * updates for this series rebuild the table, and Dispose ends that subscription.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Abstract;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.BusinessObjects.Table;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.Concrete;
using BRADENO.ServiceLayer.DataService;
using NLog;
using Ninject;
using DALTEDOR.Sync;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Sensor = BRADENO.BusinessObjects.Sensor;

namespace BRADENO.App.ViewModels.MSeries
{
	public class MSeriesViewModel : ViewModelBase<BusinessObjects.MSeries>, ILannelioObject, IComparable, ISelectable, IDisposable
	{
		/// <summary>
		/// The parameterless constructor leaves the dispatcher, messenger and services null, so any
		/// member that uses them needs the four-argument constructor.
		/// </summary>
		public MSeriesViewModel()
		{
		}

		public MSeriesViewModel(IDispatcher dispatcher, IMessenger messenger, IDriverService driverService, IExportService exportService)
		{
			_dispatcher = dispatcher;
			_messenger = messenger;
			DriverService = driverService;
			_exportService = exportService;
		}

		/// <summary>
		/// Used by the edit command to open the probe and close the device for series that are not
		/// yet complete.
		/// </summary>
		public readonly IDriverService DriverService;
		private readonly IDispatcher _dispatcher;
		private readonly IExportService _exportService;
		private readonly IMessenger _messenger;

		/// <summary>
		/// Starts at 0. CreateTable derives a row from the current depth only when this index is
		/// negative.
		/// </summary>
		private int _currentTableRowIndex;
		private RelayCommand _editMSeries;
		private RelayCommand _removeMSeries;
		private RelayCommand _exportMSeriesAsTxt;

		private RelayCommand _exportMSeriesAsXmlCommand;
		/// <summary>
		/// Comparison series for the difference table. Its rows are matched to this series' rows by
		/// depth.
		/// </summary>
		private MSeriesViewModel _previousMSeries;

		public override string ToString()
		{
			return $"MSeriesViewModel {GlobalId}";
		}

		private readonly Logger _logger = LogManager.GetLogger("MSeriesViewModel");
		/// <summary>
		/// Serializes CreateTable calls, so the header post and row posts of one build are issued
		/// together rather than interleaved with another build.
		/// </summary>
		private readonly object _syncTable = new object();
		private ObservableCollection<ChartPoint> _chartDataPoints = new ObservableCollection<ChartPoint>();
		public ObservableCollection<TableRow> MValuesTable { get; set; } = new ObservableCollection<TableRow>();
		public ObservableCollection<TableRow> DiffMValuesTable { get; set; } = new ObservableCollection<TableRow>();
		/// <summary>
		/// Resolved from the Ninject kernel when the instance is created. Load, Save, Remove and
		/// Reset on this shared collection drive persistence.
		/// </summary>
		public ObservableMSeriesCollection GlobalMSeriesCollection { get; } = BusinessObjects.NinjectKernel.GetStandardKernel().Get<ObservableMSeriesCollection>();

		public void RegisterForMSeriesMessages()
		{
			// Registration waits until a GlobalId is known, and the IsRegistered check prevents
			// registering this instance twice.
			if (GlobalId != Guid.Empty && !_messenger.IsRegistered<MSeriesMessage>(this))
				_messenger.Register<MSeriesMessage>(this, HandleMSeriesMessage);
		}

		private void HandleMSeriesMessage(object recipient, MSeriesMessage message)
		{
			// Only messages for this series are handled. Rollback messages do not trigger a
			// rebuild.
			if (message.ItemId == GlobalId && message.Message != DataManagerMessages.Rollback)
			{
				CreateTable();
				// This argument-less overload raises a change for every public property of this
				// type.
				OnPropertyChanged();
			}
		}

		public void Dispose()
		{
			// Removes every messenger handler registered for this instance, which stops
			// HandleMSeriesMessage.
			_messenger.UnregisterAll(this);
		}

		public int CompareTo(object obj)
		{
			if (obj is not MSeriesViewModel machineData)
				throw new ArgumentException("Object is not MSeriesViewModel");
			// The comparison is negated, so a later Date sorts before an earlier one. Null or any
			// other type throws.
			return -Date.CompareTo(machineData.Date);
		}

		public override void OnPropertyChanged()
		{
			// Reflection collects all public properties, so each one is announced by name before
			// the base notification.
			PropertyInfo[] properties = typeof(MSeriesViewModel).GetProperties();
			foreach (PropertyInfo propertyInfo in properties)
				OnPropertyChanged(propertyInfo.Name);
			base.OnPropertyChanged();
		}

		[Required]
		public int Orientation
		{
			// Exposed as an index into OrientationOptions. The setter maps the index back to the
			// stored value.
			get => OrientationOptions.GetIndex(BusinessObject.Orientation);
			set
			{
				if (OrientationOptions.GetIndex(BusinessObject.Orientation) == value) return;
				BusinessObject.Orientation = OrientationOptions.GetValue(value);
				Edited = true;
				OnPropertyChanged(nameof(Orientation));
			}
		}

		[Required]
		public double Depth => BusinessObject.Depth;

		/// <summary>
		/// The 'm' is not a numeric format specifier, so it is copied literally: a depth of 12.5
		/// shows as "12.50 m".
		/// </summary>
		public string DepthAsString => BusinessObject.Depth.ToString("0.00 m");

		/// <summary>
		/// Resolved from the kernel again on every read.
		/// </summary>
		public MainViewModel MainViewModel => BusinessObjects.NinjectKernel.GetStandardKernel().Get<MainViewModel>();

		[Required]
		[DataType(DataType.Date)]
		public DateTime Date
		{
			get => BusinessObject.Date;
			set
			{
				if (BusinessObject.Date == value) return;
				BusinessObject.Date = value;
				Edited = true;
				OnPropertyChanged(nameof(Date));
			}
		}

		public bool IsZeroMeasurement
		{
			get => BusinessObject.IsZeroMeasurement;
			set
			{
				if (BusinessObject.IsZeroMeasurement == value) return;
				BusinessObject.IsZeroMeasurement = value;
				Edited = true;
				OnPropertyChanged(nameof(IsZeroMeasurement));
				OnPropertyChanged(nameof(IsZeroMeasurementString));
			}
		}

		public string IsZeroMeasurementString => IsZeroMeasurement ? Resources.TechnicalTerms.ZeroMeasurement : string.Empty;

		[Required]
		public double StepLength
		{
			get => BusinessObject.StepLength;
			set
			{
				// Die Messreihe-eigene Schrittlänge ist nur im Messreihenmodus wichtig.
				// Im Nachmessungsmodus wird zwar auf die Messreihenvariable zugegriffen, 
				// jedoch soll nicht die Messreihennvariable überschrieben werden!
			}
		}

		/// <summary>
		/// Read-only index of the stored mode within StepLengthModeOptions.
		/// </summary>
		public int StepLengthMode => StepLengthModeOptions.GetIndex(BusinessObject.StepLengthMode);

		public string User
		{
			get => BusinessObject.User;
			set
			{
				if (BusinessObject.User == value) return;
				BusinessObject.User = value;
				Edited = true;
				OnPropertyChanged(nameof(User));
			}
		}

		public int MeasuringSequence
		{
			get
			{
				if (BusinessObject.StepLengthMode == BusinessObjects.Enums.StepLengthMode.Continuous)
				{
					// The continuous mode always reports sequence index 3, whatever sequence is
					// stored.
					return 3;
				}

				// In every other mode, this is the index of the stored sequence within
				// MeasuringSequenceOptions.
				return MeasuringSequenceOptions.GetIndex(BusinessObject.MeasuringSequence);
			}
		}

		/// <summary>
		/// Null when no option's Value equals the stored TurnoverType.
		/// </summary>
		public string TurnoverString =>
			TurnoverOptions.AllOptions.FirstOrDefault(x => x.Value == BusinessObject.TurnoverType)?.Text;

		public bool TurnoverEditable
		{
			get
			{
				switch (BusinessObject.StepLengthMode)
				{
					case BusinessObjects.Enums.StepLengthMode.Variable:
					case BusinessObjects.Enums.StepLengthMode.Continuous:
						return false;
				}

				switch (MeasurementState)
				{
					case BusinessObjects.Enums.MeasurementStates.Incomplete:
						// The turnover setting is locked in variable and continuous modes. In every
						// state except Empty and round 1 of Incomplete it is read-only.
						return StateCurrentMeasurementRound == 1; // Im Messmodus kann "Umschlag" nachträglich nur im ersten Durchlauf geändert werden.
					case BusinessObjects.Enums.MeasurementStates.Empty:
						return true;
				}
				return false;
			}
		}

		public MeasurementStates MeasurementState => BusinessObject.MeasurementState;

		public double StateCurrentDepth => BusinessObject.StateCurrentDepth;

		public int StateCurrentMeasurementRound
		{
			set
			{
				if (BusinessObject.StateCurrentMeasurementRound != value)
				{
					BusinessObject.StateCurrentMeasurementRound = value;
					OnPropertyChanged(nameof(StateCurrentMeasurementRound));
					// The info text depends on the round, so both names are raised.
					OnPropertyChanged(nameof(StateCurrentMeasurementRoundInfo));
				}
			}
			get => BusinessObject.StateCurrentMeasurementRound;
		}

		/// <summary>
		/// Round 1 of a sequence that has two rounds reads "1 / 2". The sequence is first mapped to
		/// its index and then back to a value, so continuous mode always uses index 3.
		/// </summary>
		public string StateCurrentMeasurementRoundInfo =>
			StateCurrentMeasurementRound + " / " +
			BusinessObjects.MSeries.DetermineNumberOfMeasuringRounds(MeasuringSequenceOptions.GetValue(MeasuringSequence));

		public void Reload()
		{
			// Asks the shared collection to load this series by its GlobalId, with this instance
			// passed along.
			GlobalMSeriesCollection.Load(GlobalId, this, true);
		}

		public ObservableCollection<ChartPoint> ChartData
		{
			get => _chartDataPoints;
			set
			{
				// Compares references only, so assigning a different collection with equal content
				// still raises a change.
				if (_chartDataPoints == value) return;
				_chartDataPoints = value;
				OnPropertyChanged(nameof(ChartData));
			}
		}

		public void ComputeChartPoints()
		{
			try
			{
				// Cleared and refilled in place, so a view bound to the same collection keeps its
				// reference.
				ChartData.Clear();

				double sumA1 = 0, sumB1 = 0;

				// Rows are walked from last to first, and each point stores the sum taken before
				// its own value is added. For round-1 A values of 1, 2 and 3 in row order, the
				// last row gets SumA1 0, the middle row 3 and the first row 5.
				for (int i = BusinessObject.MValues.Count - 1; i >= 0; i--)
				{
					var point = new ChartPoint();
					var mValueRow = BusinessObject.MValues[i];
					mValueRow.GetValue(1, Sensortyp.A, out double valueA1);
					mValueRow.GetValue(1, Sensortyp.B, out double valueB1);
					point.Depth = mValueRow.Depth;
					point.SumA1 = sumA1;
					sumA1 += valueA1;
					point.SumB1 = sumB1;
					sumB1 += valueB1;
					ChartData.Add(point);
				}

				OnPropertyChanged(nameof(ChartData));
			}
			catch (Exception ex)
			{
				// Errors are only logged, so ChartData may be left partly filled.
				_logger.Error(ex);
			}
		}

		[Required]
		public Sensors Sensors
		{
			get => BusinessObject.Sensors;
			set
			{
				if (BusinessObject.Sensors == value) return;
				BusinessObject.Sensors = value;
				Edited = true;
				OnPropertyChanged(nameof(Sensors));
				OnPropertyChanged(nameof(SensorsString));
			}
		}

		public string SensorsString
		{
			get
			{
				// Null gives an empty string. Otherwise each name is followed by a space, so the
				// text ends with a trailing space.
				if (Sensors == null) return "";
				var sb = new System.Text.StringBuilder();
				foreach (var sensor in Sensors) sb.Append(sensor.Name() + " ");
				return sb.ToString();
			}
		}

		/// <summary>
		/// Erstelle Tabellenansicht für eine Messreihe (aktuell oder historisch)
		/// </summary>
		public void CreateTable()
		{
			lock (_syncTable)
			{
				// Captured before the rebuild so the selected row survives. It is restored at the
				// end.
				var tempCurrentTableRow = CurrentTableRowIndex;

				// With no sensors, the method returns before posting anything, and both tables
				// keep their old content.
				if (Sensors.Count <= 0) return;
				var measurementRounds = BusinessObjects.MSeries.DetermineNumberOfMeasuringRounds(MeasuringSequenceOptions.GetValue(MeasuringSequence));

				// Header erstellen
				_dispatcher.Post(() =>
				{
					// Clearing and header creation run inside the posted action. The data rows are
					// built on the calling thread and then posted as well.
					MValuesTable.Clear();
					DiffMValuesTable.Clear();

					var mValueTableRow = new TableRow();
					mValueTableRow.AddHeader(Resources.TechnicalTerms.Tiefe, "[m]");
					var diffTableRow = new TableRow();
					diffTableRow.AddHeader(Resources.TechnicalTerms.Tiefe, "[m]");

					foreach (var sensor in Sensors)
					{
						for (int round = 1; round <= measurementRounds; round++)
						{
							// For a type A sensor with two rounds, the value header gets two round
							// cells plus one error cell, after the depth cell.
							mValueTableRow.Add(new HeaderCell
							{
								DisplayString = $"{sensor.Name()}{round}",
								Unit = "[" + Sensor.Sensorclasses.GetSensorclass(sensor.Sensortyp).DisplayUnit + "]"
							});

							if (sensor.Sensortyp == Sensortyp.A || sensor.Sensortyp == Sensortyp.B || sensor.Sensortyp == Sensortyp.H)
							{
								// The extra error column appears only when there are exactly two
								// rounds, after round 2, and only for A, B and H. The data loop
								// further down must add a cell under exactly the same condition,
								// otherwise the columns shift against the header.
								if (measurementRounds == 2 && round == 2)
								{
									mValueTableRow.Add(new HeaderCell
									{
										DisplayString = $"{Resources.AppResources.ErrorShort}{sensor.Name()}",
										Unit = "[" + Sensor.Sensorclasses.GetSensorclass(sensor.Sensortyp).DisplayUnit + "]"
									});
								}
							}

							// The difference header has one Δ cell per sensor and round, with no
							// error column.
							diffTableRow.Add(new HeaderCell
							{
								DisplayString = $"Δ {sensor.Name()}{round}",
								Unit = "[" + Sensor.Sensorclasses.GetSensorclass(sensor.Sensortyp).DisplayUnit + "]"
							});
						}
					}

					MValuesTable.Add(mValueTableRow);
					DiffMValuesTable.Add(diffTableRow);
				});

				// Messreihendaten erstellen
				foreach (var mValueRow in BusinessObject.MValues)
				{
					MValueRow otherMValueRow = null;
					// When PreviousMSeries is set, the row at the same depth is looked up there.
					// Difference cells are added only when a row is returned.
					if (PreviousMSeries != null) otherMValueRow = PreviousMSeries.BusinessObject.MValues.Row(mValueRow.Depth);

					var mValueTableRow = new TableRow();
					var diffTableRow = new TableRow();
					mValueTableRow.Add(new DataCell(mValueRow.Depth));
					diffTableRow.Add(new DataCell(mValueRow.Depth));
					foreach (var sensor in Sensors)
					{
						for (int round = 1; round <= measurementRounds; round++)
						{
							mValueRow.GetValue(round, sensor.Sensortyp, out double savedMeasuredValue);
							// Displayed values are converted with the sensor offset before
							// scaling. Differences further down use the raw saved values.
							var displayMeasuredValue = MeasuredValueConverter.SavedValueToDisplayValue(savedMeasuredValue, sensor.Offset);
							mValueTableRow.AddData(Sensor.Sensorclasses.GetSensorclass(sensor.Sensortyp).FormatAndScaleMValue(displayMeasuredValue));

							if (sensor.Sensortyp == Sensortyp.A || sensor.Sensortyp == Sensortyp.B || sensor.Sensortyp == Sensortyp.H)
							{
								if (measurementRounds == 2 && round == 2)
								{
									mValueRow.GetValue(1, sensor.Sensortyp, out double savedMeasurementValueRound1);
									// A saved round-2 value of 0 shows "-", but still adds a cell
									// so the row keeps the header's column count.
									if (savedMeasuredValue == 0)
									{
										mValueTableRow.AddData("-");
									}
									else
									{
										// The turnover error is computed from the saved round-1
										// and round-2 values of the same sensor.
										var cell = BusinessObject.ComputeTurnoverError(savedMeasurementValueRound1, savedMeasuredValue, sensor);
										mValueTableRow.Add(cell);
									}

								}
							}

							if (otherMValueRow != null)
							{
								otherMValueRow.GetValue(round, sensor.Sensortyp, out double savedComparisonMValue);

								// If either value is 0, the difference is shown as "-" rather than
								// computed.
								if (savedMeasuredValue == 0 || savedComparisonMValue == 0)
								{
									diffTableRow.AddData("-");
								}
								else
								{
									var diff = savedMeasuredValue - savedComparisonMValue;
									var scaledDiff = Sensor.Sensorclasses.GetSensorclass(sensor.Sensortyp).ScaleMValue(diff);
									var classification = ValueClassifications.None;
									// The bands use the absolute scaled difference: above 10 is a
									// warning and above 20 is an alert. For example, -15 is a
									// warning and 25 is an alert.
									if (Math.Abs(scaledDiff) > 10) classification = ValueClassifications.Warning;
									// This check runs after the warning check, so an alert
									// replaces a warning.
									if (Math.Abs(scaledDiff) > 20) classification = ValueClassifications.Alert;

									var cell = new DataCell(Sensor.Sensorclasses.GetSensorclass(sensor.Sensortyp).FormatMValue(scaledDiff), classification);
									diffTableRow.Add(cell);
								}
							}
						}
					}

					// Each row is posted on its own. PreviousMSeries is read when the action runs,
					// not when the row was built.
					_dispatcher.Post(() =>
					{
						MValuesTable.Add(mValueTableRow);
						if (PreviousMSeries != null)
							DiffMValuesTable.Add(diffTableRow);
					});
				}

				// Only MValuesTable is announced. DiffMValuesTable relies on its collection
				// events.
				OnPropertyChanged(nameof(MValuesTable));

				// Setze aktuellen Zeilenindex
				if (tempCurrentTableRow < 0)
					tempCurrentTableRow = (int)Math.Round(StateCurrentDepth / StepLength);

				// A negative index is replaced by StateCurrentDepth divided by StepLength,
				// rounded. Math.Round rounds halves to even, so 1.25 / 0.5 = 2.5 gives row 2.
				CurrentTableRowIndex = tempCurrentTableRow;
			}
		}

		public void AdaptMValues()
		{
			try
			{
				switch (MeasurementState)
				{
					case BusinessObjects.Enums.MeasurementStates.Incomplete:

						// If the depth grew, rows are appended every StepLength past the old
						// depth: from 10 to 11 at 0.5 this adds 10.5 and 11. Otherwise, rows
						// deeper than Depth are removed, and an unchanged depth removes none.
						if (Depth > BusinessObject.StateDepth)
						{
							// Müssen Zeilen hinzugefügt werden
							for (double i = BusinessObject.StateDepth + StepLength; i <= Depth; i += StepLength)
							{
								BusinessObject.MValues.Add(new MValueRow(i));
							}
						}
						else
						{
							// Müssen Zeilen weggenommen werden
							BusinessObject.MValues.RemoveAll((x) => x.Depth > Depth);
						}

						// Storing the new depth makes the next call compare against it.
						BusinessObject.StateDepth = Depth;

						CreateTable();
						break;

					case BusinessObjects.Enums.MeasurementStates.Empty:

						if (BusinessObject.StepLengthMode == BusinessObjects.Enums.StepLengthMode.Fixed)
						{
							// In fixed mode, empty rows are created first so the rebuilt table has
							// a row for each depth step.
							BusinessObject.CreateEmptyMValueRows();
							CreateTable();
						}
						else
						{
							// Outside fixed mode the table is only emptied and no rows are
							// created.
							_dispatcher.Post(() =>
							{
								MValuesTable.Clear();
							});
						}
						break;
				}
			}

			catch (Exception e)
			{
				// Exceptions are logged and swallowed, so the rows and table may be partly
				// updated.
				_logger.Error(e);
			}
		}

		public int CurrentTableRowIndex
		{
			get => _currentTableRowIndex;
			set
			{
				// Equal values raise no change event.
				if (_currentTableRowIndex == value) return;
				_currentTableRowIndex = value;
				OnPropertyChanged(nameof(CurrentTableRowIndex));
			}
		}

		/// <summary>
		/// Created on first access and reused afterwards. The command is disabled while Error is
		/// set.
		/// </summary>
		public RelayCommand CommandEditMSeries =>
			_editMSeries ?? (_editMSeries = new RelayCommand(ExecuteCommandEditMSeries, CanExecuteCommandEditMSeries));

		private async void ExecuteCommandEditMSeries()
		{
			// The series is loaded first. The probe task below is not awaited, so navigation
			// happens right away.
			GlobalMSeriesCollection.Load(GlobalId, this, true);

			// Öffne Sonde wenn Messreihe noch nicht abgeschlossen ist
			if (MeasurementState != BusinessObjects.Enums.MeasurementStates.Complete)
			{
				Task.Factory.StartNew(async () =>
				{
					// The overlay is shown while the probe opens. On failure, its message stays
					// visible for five seconds, and finally always hides the overlay.
					var messageBox = BusinessObjects.NinjectKernel.GetStandardKernel().Get<IMessageBox>();
					try
					{
						messageBox.SetOverlayVisible(true);
						DriverService.OpenProbe();
						DriverService.CloseDevice();
					}
					catch (Exception e)
					{
						_logger.Error(e, "OpenProbe failed.");
						messageBox.SetOverlayMessage(e.Message);
						await Task.Delay(5 * 1000);
					}
					finally
					{
						messageBox.SetOverlayVisible(false);
					}
				});
			}


			// Navigates to an editor that wraps this same instance.
			BusinessObjects.NinjectKernel.GetStandardKernel().Get<MainViewModel>().NavigateTo(new EditMSeriesViewModel(this));
		}

		private bool CanExecuteCommandEditMSeries()
		{
			if (Error) return false;

			return true;
		}

		public Result Save()
		{
			// Unedited series are not saved and return Error, so a caller cannot tell "nothing
			// to save" apart from a real failure.
			if (Edited)
			{
				switch (BusinessObject.StepLengthMode)
				{
					case BusinessObjects.Enums.StepLengthMode.Fixed:
						// The current depth is clamped to the series depth: a StateCurrentDepth of
						// 12 with Depth 10 becomes 10.
						if (BusinessObject.StateCurrentDepth > BusinessObject.Depth)
							BusinessObject.StateCurrentDepth = BusinessObject.Depth;
						break;
					case BusinessObjects.Enums.StepLengthMode.Variable:
						// Variable mode forces mf01 without turnover, and continuous mode forces
						// no turnover. These values are written before the State fields below copy
						// MeasuringSequence.
						BusinessObject.MeasuringSequence = SELDANOR.Drivers.MPMessfolge.mf01;
						BusinessObject.TurnoverType = SELDANOR.Drivers.MPUmschlagtyp.usKeiner;
						break;
					case BusinessObjects.Enums.StepLengthMode.Continuous:
						BusinessObject.TurnoverType = SELDANOR.Drivers.MPUmschlagtyp.usKeiner;
						break;
				}

				switch (MeasurementState)
				{
					case BusinessObjects.Enums.MeasurementStates.Empty:
					case BusinessObjects.Enums.MeasurementStates.VariableStepLengthEmpty:
						// For a series that has not been measured, the State fields are seeded
						// from the configured depth, step length and sequence, and the progress is
						// reset to zero.
						BusinessObject.StateDepth = BusinessObject.Depth;
						BusinessObject.StateStepLength = BusinessObject.StepLength;
						BusinessObject.StateMeasuringSequence = BusinessObject.MeasuringSequence;
						BusinessObject.StateCurrentDepth = 0;
						BusinessObject.StateCurrentMeasurementRound = 0;

						break;
				}

				// If the shared collection points at a different company, project or level, it is
				// reinitialised before saving.
				if (GlobalMSeriesCollection.CompanyGlobalId != BusinessObject.CompanyGlobalId ||
					GlobalMSeriesCollection.ProjectGlobalId != BusinessObject.ProjectGlobalId ||
					GlobalMSeriesCollection.MLevelGlobalId != BusinessObject.MLevelGlobalId)
				{
					GlobalMSeriesCollection.Initialize(BusinessObject.CompanyGlobalId, BusinessObject.ProjectGlobalId,
						BusinessObject.MLevelGlobalId);
				}

				var result = GlobalMSeriesCollection.Save(this);

				switch (result.ResultType)
				{
					case ResultTypes.Success:
						break;
					case ResultTypes.Error:
						// An error resets the shared collection. Any result type other than
						// Success or Error throws.
						GlobalMSeriesCollection.Reset();
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				return result;
			}

			return new Result()
			{
				ResultType = ResultTypes.Error
			};
		}

		public RelayCommand CommandRemoveMSeries =>
			_removeMSeries ?? (_removeMSeries = new RelayCommand(ExecuteCommandRemoveMSeries, CanExecuteCommandRemoveMSeries));

		private async void ExecuteCommandRemoveMSeries()
		{
			// A yes/no dialog naming the series is shown, and the series is removed only on an
			// affirmative answer.
			bool res = await BusinessObjects.NinjectKernel.GetStandardKernel().Get<IMessageBox>().ShowDialogAsync(string.Format(Resources.UserNotifications.MessreiheLoeschen, Name), NotificationType.Question, DialogType.YesNo) == MessageDialogResult.Affirmative;
			if (res) { GlobalMSeriesCollection.Remove(this); }
		}

		private bool CanExecuteCommandRemoveMSeries()
		{
			if (Error) return false;

			return true;
		}

		public RelayCommand CommandExportMSeriesAsTxt =>
			_exportMSeriesAsTxt ?? (_exportMSeriesAsTxt =
				new RelayCommand(ExecuteCommandExportMSeriesAsTxt, CanExecuteCommandExportMSeriesAsTxt));

		private void ExecuteCommandExportMSeriesAsTxt()
		{
			// The export directory comes from the service for the series' company, project and
			// level. Export runs only when the path is not empty.
			var exportPath = SelectExportFolder(_exportService.GetExportDir(BusinessObject.CompanyGlobalId,
				BusinessObject.ProjectGlobalId, BusinessObject.MLevelGlobalId));
			if (!string.IsNullOrEmpty(exportPath)) _exportService.ExportTxt(BusinessObject, exportPath);
		}

		private bool CanExecuteCommandExportMSeriesAsTxt()
		{
			return true;
		}

		public RelayCommand CommandExportMSeriesAsXml =>
			_exportMSeriesAsXmlCommand ?? (_exportMSeriesAsXmlCommand =
				new RelayCommand(ExecuteCommandExportMSeriesAsXml, CanExecuteCommandExportMSeriesAsXml));

		private void ExecuteCommandExportMSeriesAsXml()
		{
			var exportPath = SelectExportFolder(_exportService.GetExportDir(BusinessObject.CompanyGlobalId,
				BusinessObject.ProjectGlobalId, BusinessObject.MLevelGlobalId));
			if (!string.IsNullOrEmpty(exportPath)) _exportService.ExportXml(BusinessObject, exportPath);
		}

		private string SelectExportFolder(string defaultDir)
		{
			// Returns the given directory unchanged.
			return defaultDir;
		}

		private bool CanExecuteCommandExportMSeriesAsXml()
		{
			return true;
		}

		public MSeriesViewModel PreviousMSeries
		{
			get => _previousMSeries;
			set
			{
				// There is no equality check, so both notifications are raised on every
				// assignment.
				_previousMSeries = value;
				OnPropertyChanged(nameof(PreviousMSeries));
				OnPropertyChanged(nameof(PreviousMSeriesName));
			}
		}

		/// <summary>
		/// Prefixes the comparison series' name with "Δ ", or is empty when no comparison series is
		/// set.
		/// </summary>
		public string PreviousMSeriesName => PreviousMSeries == null ? string.Empty : "Δ " + PreviousMSeries.Name;
	}

	/// <summary>
	/// One point per value row. ComputeChartPoints fills Depth, SumA1 and SumB1 with the running
	/// sums described there.
	/// </summary>
	public class ChartPoint
	{
		public double Depth { get; set; }
		public double SumA1 { get; set; }
		public double A2 { get; set; }
		public double SumB1 { get; set; }
		public double B2 { get; set; }
	}
}
