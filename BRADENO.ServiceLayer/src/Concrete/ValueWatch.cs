/*
 * Decides per sensor type whether successive readings have settled within a tolerance, and turns
 * that into sound and progress feedback. Init builds one configuration, one value history and one
 * state per sensor class, with watching enabled only for A, B, BII, H, HII and V. Each reading
 * goes through ComputeSensorState, which updates history and state and, once StartSurveillance has
 * set the watching flag, calls ComputeFeedback. Feedback ends the watch with Ok and a
 * configuration save, or with Failed after the timeout; Stop cancels it.
 */
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BRADENO.Resources;
using BRADENO.ServiceLayer.Concrete;

namespace BRADENO.ServiceLayer.Concrete;

public class ValueWatch
{
    private readonly IMessenger _messenger;
    private readonly ISoundHandler _soundHandler;
    private readonly IConfigurationDataService _configurationDataService;
    private readonly IMeasurementService _measurementService;
    /// <summary>
    /// Recent readings per sensor type, kept by ComputeSensorState at no more than NoLastValues
    /// entries.
    /// </summary>
    private readonly Dictionary<Sensortyp, List<double>> _lastValues = new();
    private readonly Dictionary<Sensortyp, ValueWatch.SensorConfiguration> _sensorConfigurations = new();
    /// <summary>
    /// Last stored state per sensor type, read by ComputeFeedback.
    /// </summary>
    private readonly Dictionary<Sensortyp, SensorValueStates> _sensorStates = new();
    private readonly List<Sensortyp> _supportedSensors =
    [
        Sensortyp.A, Sensortyp.B, Sensortyp.BII, Sensortyp.H, Sensortyp.HII,
        Sensortyp.V
    ];
    private bool _searchSignalPlaying;
    private readonly Sensors _currentSensors;
    private bool _watchingValues;
    /// <summary>
    /// Deadline set by StartSurveillance; once it has passed without success, ComputeFeedback
    /// reports Failed.
    /// </summary>
    private DateTime _timeOut;

    /// <summary>
    /// Sets values of watch state for each sensor
    /// </summary>
    /// <param name="messenger"></param>
    /// <param name="soundHandler"></param>
    /// <param name="configurationDataService"></param>
    /// <param name="measurementService"></param>
    /// <param name="currentSensors"></param>
    public ValueWatch(IMessenger messenger,
        ISoundHandler soundHandler,
        IConfigurationDataService configurationDataService,
        IMeasurementService measurementService,
        Sensors currentSensors)
    {
        _messenger = messenger;
        _soundHandler = soundHandler;
        _configurationDataService = configurationDataService;
        _measurementService = measurementService;

        // Init does not read _currentSensors, so assigning it afterwards is harmless. Init uses
        // Dictionary.Add, so a second call on this instance, or a repeated Sensortyp, throws.
        Init(_configurationDataService.Get(false));
        _currentSensors = currentSensors;
    }

    /// <summary>
    /// Prepare values and structures to watch for specified values.
    /// </summary>
    /// <param name="config"></param>
    public void Init(Configuration config)
    {
        foreach (Sensorclass s in new Sensorclasses())
        {
            SensorConfiguration c = new()
            {
                ValueWatchEnabled = true,
                AudioEnabled = true,
                Epsilon = config.ValueWatchEpsilon / s.DisplayFactor,
                NoLastValues = config.ValueWatchNumberLastValues
            };

            // Only inclination and angle sensors are watched; every other sensor class is
            // still registered so that dictionary lookups never miss.
            if (!_supportedSensors.Contains(s.Sensortyp))
            {
                c.ValueWatchEnabled = false;
                c.AudioEnabled = false;
            }
            
            _sensorConfigurations.Add(s.Sensortyp, c);
            _lastValues.Add(s.Sensortyp, []);
            _sensorStates.Add(s.Sensortyp, SensorValueStates.Uncertain);
        }
    }

    /// <summary>
    /// Epsilon is the difference in displayed format, values are saved as Si BaseUnit.
    /// Epsilon is relative to current DisplayFactorS
    /// </summary>
    /// <param name="sensor"></param>
    /// <returns></returns>
    public void GetConfiguration(Sensor sensor, out double epsilon,
        out int numberOfLastValues)
    {
        SensorConfiguration sc = _sensorConfigurations[sensor.Sensortyp];
        numberOfLastValues = sc.NoLastValues;

        double df = sensor.Sensorclass.DisplayFactor;
        // Converts the stored epsilon back to display units, the inverse of SetConfiguration:
        // 0.0005 with factor 1000 returns 0.5.
        epsilon = sc.Epsilon * df;
    }

    public void GetConfiguration(Sensor sensor, out double epsilon,
        out int numberOfLastValues,
        out bool valueWatchEnabled,
        out bool audioEnabled)
    {
        SensorConfiguration sc = _sensorConfigurations[sensor.Sensortyp];
        numberOfLastValues = sc.NoLastValues;

        double df = sensor.Sensorclass.DisplayFactor;
        epsilon = sc.Epsilon * df;

        valueWatchEnabled = sc.ValueWatchEnabled;
        audioEnabled = sc.AudioEnabled;
    }

    /// <summary>
    /// Epsilon is displayed using current DisplayFactor,
    /// Epsilon is saved as Si BaseFactor.
    /// </summary>
    /// <param name="sensor"></param>
    /// <param name="epsilon"></param>
    /// <param name="numberOfLastValues"></param>
    /// <returns></returns>

    public void SetConfiguration(Sensor sensor, double epsilon, int numberOfLastValues)
    {
        SensorConfiguration sc = _sensorConfigurations[sensor.Sensortyp];
        sc.NoLastValues = numberOfLastValues;
        double df = sensor.Sensorclass.DisplayFactor;
        sc.Epsilon = epsilon / df;

        _sensorConfigurations[sensor.Sensortyp] = sc;
    }

    public void SetConfiguration(Sensor sensor, double epsilon, int numberOfLastValues,
        bool valueWatchEnabled, bool audioEnabled)
    {
        SensorConfiguration sc = _sensorConfigurations[sensor.Sensortyp];
        sc.NoLastValues = numberOfLastValues;
        double df = sensor.Sensorclass.DisplayFactor;
        sc.Epsilon = epsilon / df;

        sc.ValueWatchEnabled = valueWatchEnabled;
        sc.AudioEnabled = audioEnabled;

        _sensorConfigurations[sensor.Sensortyp] = sc;
    }

    /// <summary>
    /// Classifies a reading and appends it to the sensor's history; returns true only when the type
    /// is watch-enabled and the current sensors report it as existing. NotMonitored is returned
    /// when that check fails or when value watch is switched off in the configuration.
    /// </summary>
    public bool ComputeSensorState(Sensortyp sensorType,
        double currentValue,
        out SensorValueStates state)
    {
        bool returnValue = false;
        state = SensorValueStates.NotMonitored;

        SensorConfiguration c = _sensorConfigurations[sensorType];
        List<double> lastValues = _lastValues[sensorType];

        if (c.ValueWatchEnabled && _currentSensors.Exists(new Sensor(sensorType)))
        {
            state = SensorValueStates.Ok;
            // We only evaluate state if enough last values are available
            if (lastValues.Count >= c.NoLastValues)
            {
                // Trims the history to exactly NoLastValues. With NoLastValues 2, the first two
                // readings are Uncertain and build [v1, v2]; the third is Ok only if v1 and v2 are
                // nonzero and within Epsilon of v3, after which v1 is removed and v3 added, giving
                // [v2, v3].
                lastValues.RemoveRange(0, lastValues.Count - c.NoLastValues);
                foreach (double lastValue in lastValues)
                {
                    // A stored value within 1e-7 of zero makes the state Uncertain, whatever its
                    // difference to the current value.
                    if (Math.Abs(lastValue) < 0.0000001)
                    {
                        state = SensorValueStates.Uncertain;
                        break;
                    }

                    // Epsilon is in the stored base unit, so currentValue has to be in that unit
                    // as well.
                    if (Math.Abs(currentValue - lastValue) > c.Epsilon)
                    {
                        state = SensorValueStates.Uncertain;
                        break;
                    }
                }

                // Makes room for the new reading. With NoLastValues 0 the list is already empty
                // here and RemoveAt throws, so the count must be at least 1.
                lastValues.RemoveAt(0);
            }
            else
            {
                state = SensorValueStates.Uncertain;
            }

            lastValues.Add(currentValue);

            returnValue = true;

            if (_watchingValues)
            {
                // Runs before this call's state is stored, so feedback sees this sensor's state
                // from its previous reading.
                ComputeFeedback();
            }
        }
        else
        {
            returnValue = false;
        }

        // The global switch overrides only the state; the return value and the history update stay
        // as computed.
        Configuration configuration = _configurationDataService.Get(false);
        if (!configuration.ValueWatchEnabled)
        {
            state = SensorValueStates.NotMonitored;
        }

        _sensorStates[sensorType] = state;

        return returnValue;
    }

    /// <summary>
    /// Success needs every current sensor with audio enabled to be out of Uncertain; Ok and
    /// NotMonitored both count as settled, and sensors with audio disabled never block it.
    /// </summary>
    private void ComputeFeedback()
    {
        bool success = true;

        foreach (Sensor s in _currentSensors)
        {
            if (_sensorConfigurations[s.Sensortyp].AudioEnabled &&
                _sensorStates[s.Sensortyp] == SensorValueStates.Uncertain)
            {
                success = false;
                break;
            }
        }

        if (success == true)
        {
            _watchingValues = false;
            _soundHandler.Stop();
            _searchSignalPlaying = false;
            Configuration configuration = _configurationDataService.Get(true);
            // The save is started without awaiting it; the Ok message is sent before it
            // finishes.
            _measurementService.SaveDirectlyAsync(configuration);
            _messenger.Send(new ProgressInformationMessage { ProgressBarState = ProgressBarStates.Ok });
        }
        else if (_timeOut < DateTime.Now)
        {
            _watchingValues = false;
            _soundHandler.Stop();
            _searchSignalPlaying = false;
            if (_configurationDataService.Get(false).AudioSaveSignalEnabled)
                _soundHandler.PlayErrorSignalAsync();
            _messenger.Send(new ProgressInformationMessage { ProgressBarState = ProgressBarStates.Failed });
        }
        else
        {
            // Before the deadline and without success, the search signal is started once and not
            // restarted until Stop, success or timeout clears the flag.
            if (_configurationDataService.Get(false).AudioSaveSignalEnabled)
            {
                if (_searchSignalPlaying == false)
                {
                    _searchSignalPlaying = true;
                    _soundHandler.PlaySearchSignalAsync();
                }
            }
        }
    }

    /// <summary>
    /// Returns false when no current sensor has a supported type, including an empty sensor set,
    /// for which All is true.
    /// </summary>
    public bool CanStartSurveillance()
    {
        bool allSensorsNotMonitored = _currentSensors
            .All(s => (_supportedSensors.Contains(s.Sensortyp) == false));

        if (allSensorsNotMonitored == true)
        {
            return false;
        }

        return true;
    }

    public void StartSurveillance()
    {
        _watchingValues = true;
        _messenger.Send(new ProgressInformationMessage
        {
            ProgressBarState = ProgressBarStates.Show,
            ProgressMessage = AppResources.ValueSurveillanceCheckingValues
        });
        // ValueWatchTimeout is read as seconds: with 10 the deadline is ten seconds from now,
        // checked only when a reading reaches ComputeFeedback.
        _timeOut = DateTime.Now.AddSeconds(_configurationDataService.Get(false).ValueWatchTimeout);
    }

    public void Stop()
    {
        _soundHandler.Stop();
        _searchSignalPlaying = false;
        // Cancel is reported only while surveillance is running.
        if (_watchingValues)
            _messenger.Send(new ProgressInformationMessage { ProgressBarState = ProgressBarStates.Canceled });
        _watchingValues = false;
    }

    /// <summary>
    /// A reference type, so changes made through an instance fetched from the dictionary already
    /// reach the stored entry; NoLastValues 2 is a default that Init overwrites.
    /// </summary>
    private class SensorConfiguration
    {
        public int NoLastValues = 2;
        public bool ValueWatchEnabled;
        public double Epsilon;
        public bool AudioEnabled;
    }
}
