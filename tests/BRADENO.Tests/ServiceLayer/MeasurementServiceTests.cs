/*
 * Drives the kernel's IMeasurementService through whole series on the GALRALIO-HPG simulation.
 * StartSeriesAsync loads the drivers, picks the simulation with its default access parameters and
 * sets the view callbacks. It then creates a series, cuts it to one metre, starts it and waits
 * until every sensor channel has shown a value. The tests save and read back, let ValueWatch save
 * by itself, feed ExModeWatch pressures and timeouts, check which setups are refused, and run the
 * motor and laser services in simulation. Dialogs go to ServiceKernel.MessageBox; every test that
 * changes its answer sets it back to Affirmative. Dispose closes the measurement, drops the
 * message registrations and turns ValueWatch and the motor off, so the next test starts from the
 * same settings.
 */
using System.Collections.Concurrent;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.Concrete;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.Tests.BusinessData;
using CommunityToolkit.Mvvm.Messaging;
using Ninject;
using SELDANOR.Drivers;
using Xunit;

namespace BRADENO.Tests.ServiceLayer;

/// <summary>
/// MeasurementService on the GALRALIO-HPG simulation, driven as the measurement view model does,
/// with ValueWatch and ExModeWatch; the motor and laser services in their simulation modes.
/// </summary>
[Collection(KernelCollection.Name)]
public class MeasurementServiceTests : IDisposable
{
    private readonly IKernel _kernel = ServiceKernel.Kernel;
    /// <summary>
    /// Key for this test's messenger registrations, all dropped in Dispose.
    /// </summary>
    private readonly object _recipient = new();
    /// <summary>
    /// Last display state per channel. The service's display callback writes it and the test reads
    /// it, hence a concurrent dictionary.
    /// </summary>
    private readonly ConcurrentDictionary<int, SensorValueStates> _channels = new();

    public void Dispose()
    {
        _kernel.Get<IMeasurementService>().CloseMeasurement();
        _kernel.Get<IMessenger>().UnregisterAll(_recipient);
        Configure(c => (c.ValueWatchEnabled, c.MotorType) = (false, MotorType.None));
    }

    /// <summary>
    /// Loads the configuration, applies the change and saves it back through the same data service.
    /// </summary>
    private void Configure(Action<Configuration> change)
    {
        var service = _kernel.Get<IConfigurationDataService>();
        var configuration = service.Get(true);
        change(configuration);
        service.Save(configuration);
    }

    /// <summary>
    /// A new series on the simulation probe for the given measuring point, cut to two depths (0.5
    /// and 1, sequence mf10u10, two passes), set up and measuring, with a first reading of each
    /// sensor in.
    /// </summary>
    private async Task<(MSeries, Result)> StartSeriesAsync(MLevel mLevel, StepLengthMode stepLengthMode = StepLengthMode.Fixed)
    {
        var driverService = _kernel.Get<IDriverService>();
        await driverService.LoadDrivers();
        var access = new MStationAccess { Messanlagenfamilie = "GALRALIO-HPGSimulation" };
        access.DefaultAccessParameter(driverService.DriverProxyList, access.AccessParameter);
        driverService.SetMStationAccess(access.Messanlagenfamilie, "", access.AccessParameter);

        var service = _kernel.Get<IMeasurementService>();
        // Only the display state is kept; the other callbacks are set to do nothing.
        service.CallbackDisplayValue = (rec, state) => _channels[rec.Messkanal] = state;
        service.CallbackUpdateCurrentState = (depth, round) => { };
        service.CallbackTableGotoCurrentDepth = depth => { };
        service.CallbackNavigateBack = () => { };
        service.CallbackDisplayMotorPositionAndStatus = (position, status) => { };
        var ms = await service.CreateMSeriesForNewMeasurementAsync(mLevel.CompanyGlobalId, mLevel.ProjectGlobalId, mLevel.GlobalId, Orientierung.Vertikal, null);
        ms.StepLengthMode = stepLengthMode;
        ms.Depth = 1;
        // The rows are created after the depth is set, so they follow the one-metre depth.
        ms.CreateEmptyMValueRows();

        var result = await service.SetupMeasurementAsync(ms, Orientierung.Vertikal, 0);
        if (result.ResultType == ResultTypes.Success)
        {
            Assert.True(service.ProbeMeasuring);
            // Polls up to 100 × 50 ms for every sensor's channel to have shown a value. If none
            // does, the test goes on without failing here.
            for (var i = 0; i < 100 && !ms.Sensors.All(sensor => _channels.ContainsKey(sensor.Messkanal)); i++) await Task.Delay(50);
        }
        return (ms, result);
    }

    [Fact]
    public async Task Series_TwoDepthsStepped_ValuesSavedAndReadBackFromXml()
    {
        var (ms, _) = await StartSeriesAsync(ServiceKernel.SavedMLevel());
        Assert.Equal([Sensortyp.A, Sensortyp.B], ms.Sensors.Select(s => s.Sensortyp));
        var service = _kernel.Get<IMeasurementService>();
        var configuration = _kernel.Get<IConfigurationDataService>().Get(false);

        Assert.True(await service.SaveDirectlyAsync(configuration));
        // Each direct save stores the current reading and moves to the next depth. Two saves fill
        // pass 1 at 0.5 and 1.0 and leave pass 2 at zero, so the series stays Incomplete.
        Assert.True(await service.SaveDirectlyAsync(configuration));

        var saved = _kernel.Get<IMSeriesDataService>().Get(ms.CompanyGlobalId, ms.ProjectGlobalId, ms.MLevelGlobalId, ms.GlobalId);
        Assert.Equal(MeasurementStates.Incomplete, saved.MeasurementState);
        Assert.Equal([0.5, 1.0], saved.MValues.Select(row => row.Depth).Order());
        foreach (var row in saved.MValues)
        {
            foreach (var sensor in saved.Sensors)
            {
                row.GetValue(1, sensor.Sensortyp, out var pass1);
                row.GetValue(2, sensor.Sensortyp, out var pass2);
                Assert.NotEqual(0, pass1);
                Assert.Equal(0, pass2);
            }
        }
    }

    [Fact]
    public async Task ValueWatch_SavesASettledReadingByItself()
    {
        // The watch compares a single last value with a tolerance of 1000; Dispose switches it off
        // again.
        Configure(c => (c.ValueWatchEnabled, c.ValueWatchEpsilon, c.ValueWatchNumberLastValues) = (true, 1000, 1));
        var progress = KernelSetup.Listen<ProgressInformationMessage>(_recipient);
        var (ms, _) = await StartSeriesAsync(ServiceKernel.SavedMLevel());

        await _kernel.Get<IMeasurementService>().SaveAsync();
        // Waits up to 100 × 50 ms for an Ok progress message before checking what was saved.
        for (var i = 0; i < 100 && !progress.ToList().Any(m => m.ProgressBarState == ProgressBarStates.Ok); i++) await Task.Delay(50);

        Assert.Equal((ProgressBarStates.Show, AppResources.ValueSurveillanceCheckingValues), (progress[0].ProgressBarState, progress[0].ProgressMessage));
        Assert.Contains(progress.ToList(), m => m.ProgressBarState == ProgressBarStates.Ok);
        var saved = _kernel.Get<IMSeriesDataService>().Get(ms.CompanyGlobalId, ms.ProjectGlobalId, ms.MLevelGlobalId, ms.GlobalId);
        // Exactly one row holds a pass-1 A value, the one ValueWatch saved.
        Assert.Single(saved.MValues, row => { row.GetValue(1, Sensortyp.A, out var value); return value != 0; });
        Assert.Equal(SensorValueStates.Ok, _channels[ms.Sensors.GetSensor(Sensortyp.A).Messkanal]);
    }

    [Fact]
    public async Task ExModeWatch_PressureOutOfRange_SwitchesTheProbeOffAndAsks()
    {
        await StartSeriesAsync(ServiceKernel.SavedMLevel());
        var service = _kernel.Get<IMeasurementService>();
        var watch = _kernel.Get<ExModeWatch>();
        // Dialogs in the try block are answered Negative; the finally block restores Affirmative
        // for later tests.
        ServiceKernel.MessageBox.Answer = MessageDialogResult.Negative;
        try
        {
            watch.Initialize();
            // A single out-of-range pressure on the first channel is enough to switch the probe
            // off.
            watch.CheckKI(5.0);
        }
        finally
        {
            ServiceKernel.MessageBox.Answer = MessageDialogResult.Affirmative;
        }

        Assert.False(service.ProbeMeasuring);
        Assert.Contains(ServiceKernel.MessageBox.Shown.ToList(), m => m.StartsWith(UserNotifications.KellerdruckUnzulaessig) && m.Contains(UserNotifications.ExBetriebAbschalten));
        Assert.True(_kernel.Get<IDriverService>().ExMode);
        // ExMode stays on after the trip, so the test turns it off itself.
        _kernel.Get<IDriverService>().ExMode = false;
    }

    /// <summary>
    /// Setup rules: a second series is refused while one runs; an incomplete series asks before it
    /// goes on with its values; a complete one is refused without a message.
    /// </summary>
    [Fact]
    public async Task Setup_RunningRefused_IncompleteAsksAndKeepsItsValues_CompleteRefused()
    {
        var (ms, _) = await StartSeriesAsync(ServiceKernel.SavedMLevel());
        var service = _kernel.Get<IMeasurementService>();
        // Setting up the running series again is refused with a message.
        var result = await service.SetupMeasurementAsync(ms, Orientierung.Vertikal, 0);
        Assert.Equal((ResultTypes.ErrorWithMessageOnly, UserNotifications.MeasurementAlreadyStarted), (result.ResultType, result.ErrorMessage));

        Assert.True(await service.SaveDirectlyAsync(_kernel.Get<IConfigurationDataService>().Get(false)));
        service.CloseMeasurement();
        var saved = _kernel.Get<IMSeriesDataService>().Get(ms.CompanyGlobalId, ms.ProjectGlobalId, ms.MLevelGlobalId, ms.GlobalId);
        Assert.Equal(MeasurementStates.Incomplete, saved.MeasurementState);
        // Cleared so that Shown[0] below is the question about the incomplete series.
        ServiceKernel.MessageBox.Shown.Clear();
        result = await service.SetupMeasurementAsync(saved, Orientierung.Vertikal, 0);
        Assert.Equal(ResultTypes.Success, result.ResultType);
        Assert.StartsWith(UserNotifications.MessreiheNichtVollstaendig1, ServiceKernel.MessageBox.Shown[0]);
        // The series goes on with the one pass-1 A value from the single save above.
        Assert.Single(saved.MValues, row => row.MValues[0, (int)Sensortyp.A] != 0);
        service.CloseMeasurement();

        saved.SetZeigerComplete();
        Assert.Equal(MeasurementStates.Complete, saved.MeasurementState);
        result = await service.SetupMeasurementAsync(saved, Orientierung.Vertikal, 0);
        // A complete series is refused with an empty message, and the probe is not started.
        Assert.Equal((ResultTypes.InformationWithMessageOnly, ""), (result.ResultType, result.ErrorMessage));
        Assert.False(service.ProbeMeasuring);
    }

    /// <summary>
    /// ExModeWatch reaches Measurement only once all four channels passed; then a pressure deviation
    /// between the two channels, or three timeouts in a row, switch the probe off and ask. A
    /// deviation while starting again switches off, asks and keeps the start-up state.
    /// </summary>
    [Fact]
    public void ExModeWatch_StartNeedsAllFourChannels_ThenDeviationOrTimeoutsTrip()
    {
        var watch = _kernel.Get<ExModeWatch>();
        _kernel.Get<IMeasurementService>();
        var shown = ServiceKernel.MessageBox.Shown;
        shown.Clear();
        ServiceKernel.MessageBox.Answer = MessageDialogResult.Negative;
        try
        {
            watch.Initialize();
            // Three of the four channels have passed, so the watch is still starting.
            watch.CheckKI(2.0);
            watch.CheckKII(2.0);
            watch.CheckEI(1.0);
            Assert.Equal(ExModeWatchState.StartMeasurement, watch.State);
            watch.CheckEII(1.05);
            Assert.Equal(ExModeWatchState.Measurement, watch.State);
            Assert.Empty(shown);

            watch.CheckKI(2.0);
            watch.CheckKII(2.5);
            // A 2.0 versus 2.5 pair trips the watch. The first dialog is the deviation message,
            // formatted with 0.2; the second asks about switching the probe on.
            Assert.StartsWith(string.Format(UserNotifications.KellerdruckAbweichung, 0.2), shown[0]);
            Assert.Contains(UserNotifications.SondeEinschalten, shown[1]);

            shown.Clear();
            watch.TimeoutCounter = 1;
            watch.TimeoutCounter = 2;
            Assert.Empty(shown);
            // Only the third timeout in a row raises a dialog.
            watch.TimeoutCounter = 3;
            Assert.StartsWith(UserNotifications.ProbeCommunicationFailed, Assert.Single(shown));

            shown.Clear();
            watch.Initialize();
            watch.CheckKI(2.0);
            watch.CheckKII(2.5);
            watch.CheckEI(1.0);
            watch.CheckEII(1.0);
            // After a deviation while starting, all four channels pass yet the state stays
            // StartMeasurement, with one dialog.
            Assert.Equal(ExModeWatchState.StartMeasurement, watch.State);
            Assert.Contains(UserNotifications.ExBetriebAbschalten, Assert.Single(shown));
        }
        finally
        {
            ServiceKernel.MessageBox.Answer = MessageDialogResult.Affirmative;
            shown.Clear();
            // ExMode is reset even if a check fails, so later tests run without it.
            _kernel.Get<IDriverService>().ExMode = false;
        }
    }

    /// <summary>
    /// A continuous scan needs the cable drum motor; a 32-bit motor that isn't there is reported
    /// and the series isn't started (the motor type is no simulation switch).
    /// </summary>
    [Fact]
    public async Task ContinuousSeries_MotorMissingOrNotConnected_IsRefusedWithItsDialog()
    {
        var shown = ServiceKernel.MessageBox.Shown;
        shown.Clear();
        // The continuous series with no motor configured is refused, and the only dialog demands
        // the cable drum motor.
        var (ms, result) = await StartSeriesAsync(ServiceKernel.SavedMLevel(), StepLengthMode.Continuous);
        Assert.NotEqual(ResultTypes.Success, result.ResultType);
        Assert.Equal([UserNotifications.MotorCableDrumMandatory], shown);

        // A 32-bit motor on port 99 at 9600 baud, where no device answers.
        Configure(c => (c.MotorType, c.MotorComPortNo, c.MotorBaudrate) = (MotorType.AxisPro32Bit, 99, 9600));
        shown.Clear();
        result = await _kernel.Get<IMeasurementService>().SetupMeasurementAsync(ms, Orientierung.Vertikal, 0);

        Assert.NotEqual(ResultTypes.Success, result.ResultType);
        Assert.Equal([UserNotifications.MotorNotConnected], shown);
        // The probe is not left running after the refused setup.
        Assert.False(_kernel.Get<IMeasurementService>().ProbeMeasuring);
    }

    [Fact]
    public async Task MotorAndLaserSimulations_ReportPositionsAndOneTurnOfDistances()
    {
        var motor = _kernel.Get<IMotorService>();
        Assert.True(motor.Init("COM1", 9600, 1, 2.5, true));
        motor.Start();
        Assert.True(motor.MoveToAbsDepth(2.0));
        // Waits up to 250 × 20 ms for the motor to report the target depth.
        for (var i = 0; i < 250 && !motor.ActualDepthReached; i++) await Task.Delay(20);
        Assert.Equal(2.0, motor.ActualDepth);
        // Back to the top at 1.5 m/s on the one-second simulation timer.
        Assert.True(motor.SetMaxVelocity(1500));
        Assert.True(motor.MoveToAbsDepth(0));
        for (var i = 0; i < 150 && motor.ActualDepth > 1; i++) await Task.Delay(20);
        // From 2.0 m at 1.5 m/s, one tick of the one-second timer leaves 2.0 − 1.5 = 0.5 m, short
        // of the target. The next tick reaches 0.
        Assert.InRange(motor.ActualDepth, 0.4, 0.6);
        Assert.False(motor.ActualDepthReached);
        for (var i = 0; i < 150 && !motor.ActualDepthReached; i++) await Task.Delay(20);
        Assert.Equal(0, motor.ActualDepth);
        Assert.True(MotorService.IsMotorStatusWithoutError(motor.ActualStatus));
        // MotorUnwind counts as a status without error.
        Assert.True(MotorService.IsMotorStatusWithoutError(StatusFlag.MotorUnwind));
        Assert.True(motor.Stop());
        Assert.True(motor.Done());

        var laser = _kernel.Get<ILaserCaliberService>();
        var turns = new ConcurrentQueue<DataTurn>();
        Assert.True(laser.Init("COM2", 115200, 1, 0, simulation: true));
        Assert.True(laser.Start(turns.Enqueue));
        // The callback queues each turn; the loop waits up to 150 × 20 ms for the first.
        for (var i = 0; i < 150 && turns.IsEmpty; i++) await Task.Delay(20);
        Assert.True(laser.Stop());
        Assert.True(laser.Done());
        Assert.True(turns.TryDequeue(out var turn));
        Assert.Equal(360, turn.Distances.Length);
        Assert.All(turn.Distances, d => Assert.InRange(d, 70, 81));
        // One value per degree, 360 in all, each between 70 and 81; the value at index 180 lies
        // more than 9 above the one at index 0.
        Assert.True(turn.Distances[180] > turn.Distances[0] + 9);
    }
}
