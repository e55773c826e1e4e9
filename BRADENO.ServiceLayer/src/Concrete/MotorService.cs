using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using BRADENO.ServiceLayer.Abstract;
using NLog;

namespace BRADENO.ServiceLayer.Concrete
{
    // Summary:
    //     MotorService is the wrapper that talks with the actual motor controller of the device
    public class MotorService : IMotorService
    {
        private readonly Logger _logger = LogManager.GetLogger("MotorService");

        /// <summary>
        /// Private variables
        /// </summary>
        private readonly object _motorCharactersObject = new();
        private readonly object _motorFunctionObject = new();

        private MotorCommunication _motorCommunication;
        private bool _simulation;
        private double _simulatedDepth;
        /// <summary>
        /// The timer fires every second, so a simulated velocity of 2 moves the depth by 0.002 per
        /// tick.
        /// </summary>
        private const double _simulatedVelocityFactor = 0.001; // for simulation every second this is done once: depth = depth + velocity * factor
        private double _simulatedVelocity;
        /// <summary>
        /// Metres to position steps: 1 m is 25,262,732 steps, so 1.589 m comes to about 40,142,481
        /// steps and int.MaxValue is reached at about 85 m.
        /// </summary>
        private const int positionToDepthFactor = 25_262_732; // calculation from meters to thread position in stp
        /// <summary>
        /// Metres per second to steps per second, rounded: 0.5 m/s gives 11.5, which rounds to 12,
        /// and any speed under about 0.022 m/s rounds to 0, so the brake is not released for it.
        /// </summary>
        private const int positionToDepthVelocityFactor = 23; // calculation from meters/seconds to thread velocity in stps
        private int _simulatedStatus;
        private double _simulatedTargetDepth;
        private bool _simulatedMovingToDepth;
        private bool _simulatedBrakeEnabled = true;
        /// <summary>
        /// The timer is static, so all instances share one; starting a second simulation replaces
        /// the reference and the earlier timer is never stopped.
        /// </summary>
        private static System.Timers.Timer simulationTimer;

        /// <summary>
        /// Shared variable with possible concurrent access (lock necessary)
        /// </summary>
        private bool _continualReadMotorCharacters;


        /// <summary>
        /// Creates an instance of the MotorService.
        /// </summary>
        public MotorService()
        {
            _motorCommunication = new MotorCommunication();
        }

        /// <summary>
        /// Init
        /// </summary>
        /// <param name="comPort">e.g. "COM5"</param>
        /// <param name="baudRate">e.g. BaudRate.Baud57600NMW</param>
        /// <param name="maxDepthVelocity">maximum velocity of motor [m/s]</param>
        /// <param name="maxCurrentEmergencyMotorStop">maximum current for emergency motor stop [A]</param>
        /// <param name="motorSimulation">true to enable simulation instead real hardware</param>
        public bool Init(string comPort, int baudRate, int maxDepthVelocity, double maxCurrentEmergencyMotorStop, bool motorSimulation)
        {
            // The lock serializes the whole setup against the polling loop and other commands that
            // share one serial link.
            lock (_motorFunctionObject)
            {
                if (motorSimulation)
                {
                    _simulation = motorSimulation;
                    _simulatedDepth = 1.589; // the starting position of the robot
                    // Simulation only starts the timer and never opens a port, so Done and Stop
                    // later dispose the timer instead of closing communication.
                    if (!SimulationDepthFromVelocity())
                    {
                        _logger.Error("Init error: cannot start simulation!");
                        return false;
                    }

                    return true;
                }

                if (!_motorCommunication.OpenCommunication(comPort, baudRate))
                {
                    _logger.Error("Init error: cannot start motor communication!");
                    return false;
                }

                // Changes units here
                var maxCurrentMotor = 12;// in [A]

                // The maximum speed is converted to steps/s before it is sent; a maximum of 1 m/s
                // becomes 23.
                if (!_motorCommunication.Initialization(DepthToPositionVelocity(maxDepthVelocity), maxCurrentMotor))
                {
                    _logger.Error("Init error: cannot start initialize motor communication!");
                    _motorCommunication.CloseCommunication();
                    return false;
                }

                // The emergency stop limit goes to user variable 21 in mA; 2.5 A is written as
                // 2500.
                var maxCurrentEmergencyMotorStop_mA = Convert.ToInt32(maxCurrentEmergencyMotorStop * 1000);
                if (!SetMaxCurrentEmergencyMotorStop(maxCurrentEmergencyMotorStop_mA))
                {
                    _motorCommunication.CloseCommunication();
                    return false;
                }

                return true;
            }
        }

        public bool InitForContinuousMeasurement()
        {
            // Uses the same 12 A limit as the running current, written as 12000 mA.
            var maxCurrentEmergencyMotorStop_mA = 12 * 1000;
            if (!SetMaxCurrentEmergencyMotorStop(maxCurrentEmergencyMotorStop_mA))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// In simulation this needs the timer created by Init; Stop also disposes it, so calling
        /// both stops an already disposed timer.
        /// </summary>
        public bool Done()
        {
            if (_simulation)
            {
                simulationTimer.Stop();
                simulationTimer.Dispose();

                return true;
            }

            return _motorCommunication.CloseCommunication();
        }

        public void Start()
        {
            // The flag is set before the task starts, so the loop does not exit at once; Stop
            // clears it under the function lock.
            _continualReadMotorCharacters = true;
            Task.Run(ReadMotorCharacters);
        }

        /// <summary>
        /// stops the continuous motor communication and stops the motor movement
        /// </summary>
        public bool Stop()
        {
            // The polling loop takes the same lock, so Stop waits for the current poll cycle to
            // end before the motor is stopped.
            lock (_motorFunctionObject)
            {
                _continualReadMotorCharacters = false;
                var ret = StopMovement();

                if (_simulation)
                {
                    simulationTimer.Stop();
                    simulationTimer.Dispose();
                    return true;
                }

                return ret;
            }
        }

        /// <summary>
        /// threaded function runs while member boolean variable is true. updates current motor characters
        /// </summary>
        private void ReadMotorCharacters()
        {
            // The loop has no delay, so it polls the board back to back and takes the function
            // lock on every cycle.
            while (_continualReadMotorCharacters)
            {
                // The four reads share one lock, so a command from another thread runs only
                // between whole poll cycles.
                lock (_motorFunctionObject)
                {
                    if (ReadCurrentDepth(out var depth))
                    {
                        // The private fields are written directly without _motorCharactersObject,
                        // while the public properties read them under that lock.
                        _actualDepth = depth;
                    }

                    if (ReadCurrentDepthVelocity(out var depthVelocity))
                    {
                        _actualVelocity = depthVelocity;
                    }

                    if (ReadStatusFlag(out var statusFlag))
                    {
                        // The status is decoded with the velocity just read; if that read failed,
                        // depthVelocity is 0 and the status reads as MotorWind.
                        _actualStatus = EvaluationStatusFlag(statusFlag, depthVelocity);
                    }

                    if (GetDepthReachedFlag(out var depthReached))
                    {
                        _actualDepthReached = depthReached;
                    }
                }
            }
        }

        private void UpdateSimulatedDepthVelocityStatus(object sender, ElapsedEventArgs e)
        {
            _simulatedDepth += _simulatedVelocity * _simulatedVelocityFactor;
        }

        private void CheckTargetDepthReached(object sender, ElapsedEventArgs e)
        {
            if (!_simulatedMovingToDepth)
            {
                return;
            }

            // The target counts as reached only once the depth falls below it, which matches
            // moving upward toward 0; a target approached from above is never stopped here.
            if (_simulatedDepth - _simulatedTargetDepth < 0)
            {
                _simulatedVelocity = 0.0;
                _simulatedDepth = _simulatedTargetDepth;
                _simulatedMovingToDepth = false;
            }
        }

        private bool SimulationDepthFromVelocity()
        {
            simulationTimer = new System.Timers.Timer(1000); // update simulated depth every second
            simulationTimer.Elapsed += UpdateSimulatedDepthVelocityStatus;
            simulationTimer.Elapsed += CheckTargetDepthReached;
            simulationTimer.AutoReset = true;
            simulationTimer.Enabled = true;

            return true;
        }

        /// <summary>
        /// Sets the zero position value of the motor
        /// </summary>
        public bool SetZeroPosition()
        {
            lock (_motorFunctionObject)
            {
                if (_simulation)
                {
                    _simulatedDepth = 0;
                    return true;
                }


                return _motorCommunication.SetActualPosition(0);
            }
        }

        /// <summary>
        /// Sets the maximum velocity of the motor.
        /// </summary>
        /// <param name="maxVelocity">can only be set during initialization, therefore just pass the already specified limit velocity of MainWindow</param>
        public bool SetMaxVelocity(int maxVelocity)
        {
            lock (_motorFunctionObject)
            {
                if (_simulation)
                {
                    // In simulation the maximum speed becomes the current simulated velocity, so
                    // the depth starts changing on the next tick.
                    _simulatedVelocity = maxVelocity;
                    return true;
                }

                // unit change
                var limitPos = DepthToPositionVelocity(maxVelocity);
                return _motorCommunication.SetMaxVelocity(limitPos);
            }
        }

        /// <summary>
        /// gets current motor position.
        /// </summary>
        /// <param name="position">in [steps]</param>
        private bool ReadCurrentPosition(out int position)
        {
            lock (_motorFunctionObject)
            {
                return _motorCommunication.GetActualPosition(out position);
            }
        }

        /// <summary>
        /// gets current motor position.
        /// </summary>
        /// <param name="depth">current position in [m]</param>
        private bool ReadCurrentDepth(out double depth)
        {
            lock (_motorFunctionObject)
            {
                if (_simulation)
                {
                    depth = _simulatedDepth;
                    return true;
                }


                if (!_motorCommunication.GetActualPosition(out var position))
                {
                    depth = 0;
                    return false;
                }


                // change unit [steps to meter]
                depth = PositionToDepth(position);
                return true;
            }
        }

        /// <summary>
        /// gets current motor position velocity.
        /// </summary>
        /// <param name="positionVelocity">current position velocity in [steps/s]</param>
        private bool ReadCurrentPositionVelocity(out int positionVelocity)
        {
            lock (_motorFunctionObject)
            {
                return _motorCommunication.GetVelocity(out positionVelocity);
            }
        }

        /// <summary>
        /// gets current motor depth velocity.
        /// </summary>
        /// <param name="depthVelocity">current depth velocity in [m/s]</param>
        private bool ReadCurrentDepthVelocity(out double depthVelocity)
        {
            lock (_motorFunctionObject)
            {
                if (_simulation)
                {
                    depthVelocity = _simulatedVelocity;
                    return true;
                }


                if (!_motorCommunication.GetVelocity(out var positionVelocity))
                {
                    depthVelocity = 0;
                    return false;
                }


                // change unit [steps to meter]
                depthVelocity = PositionToDepthVelocity(positionVelocity);
                return true;
            }
        }

        /// <summary>
        /// gets current state flag byte of the motor.
        /// </summary>
        /// <param name="status">bit coded information see description</param>
        private bool ReadStatusFlag(out int status)
        {
            lock (_motorFunctionObject)
            {
                if (_simulation)
                {
                    status = _simulatedStatus;
                    return true;
                }

                return _motorCommunication.GetStateByte(out status);
            }
        }

        /// <summary>
        /// evaluates the bit coded state byte of the motor
        /// </summary>
        /// <param name="status">bit coded state byte</param>
        /// <param name="velocity">current depth velocity in [m/s]</param>
        /// <returns>the resulting motor status</returns>
        private StatusFlag EvaluationStatusFlag(int status, double velocity)
        {
            // Bits are tested from lowest to highest, so only the first error is reported: status
            // 0x21 gives ErrorStopEmergencyButton, not the brake state; bit 16 is never tested.
            if ((status & 1) != 0)
            {
                return StatusFlag.ErrorStopEmergencyButton;
            }

            if ((status & 2) != 0)
            {
                return StatusFlag.ErrorStopHighCurrent;
            }

            if ((status & 4) != 0)
            {
                return StatusFlag.ErrorStopHighTemperatureMotor;
            }

            if ((status & 8) != 0)
            {
                return StatusFlag.ErrorStopHighTemperatureDriver;
            }

            if ((status & 32) != 0)
            {
                return StatusFlag.MotorStopBrakeApplied;
            }

            if ((status & 64) != 0)
            {
                return StatusFlag.MotorStopBrakeAppliedSoon;
            }

            // Positive velocity means unwinding; zero or negative is reported as MotorWind, so
            // NoMovement is never returned here.
            if (velocity > 0)
            {
                return StatusFlag.MotorUnwind;
            }

            return StatusFlag.MotorWind;
        }

        // Summary:
        //     Gets flag whether target depth is reached
        //
        // Parameters:
        //   bool depthReached flag is depth is reached
        //
        // Returns:
        //     bool if status action was successful
        public bool GetDepthReachedFlag(out bool depthReached)
        {
            lock (_motorFunctionObject)
            {
                if (_simulation)
                {
                    // In simulation, reached means within 1 mm of the target.
                    depthReached = Math.Abs(_simulatedTargetDepth - _simulatedDepth) < 0.001;
                    return true;
                }

                depthReached = false;
                if (!_motorCommunication.GetAxisParameter(55, out var depthReachedInt))
                {
                    return false;
                }


                // Axis parameter 55 counts as reached only when it is exactly 1.
                depthReached = depthReachedInt == 1;
                return true;
            }
        }

        /// <summary>
        /// Moves robot to specified absolute depth.
        /// </summary>
        /// <param name="targetDepth">desired depth</param>
        public bool MoveToAbsDepth(double targetDepth)
        {
            lock (_motorFunctionObject)
            {
                if (_simulation)
                {
                    _simulatedMovingToDepth = true;
                    _simulatedTargetDepth = targetDepth;

                    // In simulation a target of 0 reverses the current velocity so the timer moves
                    // toward 0; any other target is set at once.
                    if (targetDepth == 0)
                    {
                        _simulatedVelocity *= -1;
                    }
                    else
                    {
                        _simulatedVelocity = 0;
                        _simulatedDepth = targetDepth;
                    }

                    return true;
                }

                // The brake must be released first or the board would be asked to move against it;
                // if the release fails, no move is sent.
                if (!ReleaseBrake())
                {
                    return false;
                }


                // Absolute move: 2 m becomes position 50,525,464.
                return _motorCommunication.MovePosition(0, DepthToPosition(targetDepth));
            }
        }

        /// <summary>
        /// Brings the robot to a halt, apllies brake.
        /// </summary>
        public bool StopMovement()
        {
            lock (_motorFunctionObject)
            {
                if (_simulation)
                {
                    _simulatedVelocity = 0;
                    return true;
                }


                return _motorCommunication.MotorStop();
            }
        }

        /// <summary>
        /// sets the maximum current for the emergency motor stop
        /// </summary>
        /// <param name="value">maximum current in [mA]</param>
        private bool SetMaxCurrentEmergencyMotorStop(int value)
        {
            byte userVariableNr = 21;
            lock (_motorFunctionObject)
            {
                return _motorCommunication.SetUserVariable(userVariableNr, value);
            }
        }

        /// <summary>
        /// changes brake wait time
        /// </summary>
        private bool SetBrakeActualWaitTime(int value)
        {
            byte userVariableNr = 16;
            return _motorCommunication.SetUserVariable(userVariableNr, value);
        }

        /// <summary>
        /// gets whether the automatic brake is enabled
        /// </summary>
        public bool AutomaticBrakeStatus(out bool? enabled)
        {
            if (_simulation)
            {
                enabled = _simulatedBrakeEnabled;
                return true;
            }

            if (GetMinSpeedForNoBrake(out var brake))
            {
                if (brake == 0)
                {
                    enabled = false;
                }
                else
                {
                    enabled = true;
                }

                return true;
            }

            enabled = null;
            return false;
        }

        /// <summary>
        /// gets the minimal speed for no brake switching
        /// </summary>
        private bool GetMinSpeedForNoBrake(out int value)
        {
            byte userVariableNr = 25;
            lock (_motorFunctionObject)
            {
                return _motorCommunication.GetUserVariable(userVariableNr, out value);
            }
        }

        /// <summary>
        /// Sets the minimal speed for no brake switching.
        /// If a load is applied and the minimal speed is crossed then a brake switch is performed.
        /// The motor velocity is reduced to 10 pseugo steps then the brake is released and after 
        /// 500ms the motor current is zeroed.
        /// </summary>
        /// <param name="value">the minimal speed [step/s], a good value is 5</param>
        private bool SetMinSpeedForNoBrake(int value)
        {
            byte userVariableNr = 25;
            return _motorCommunication.SetUserVariable(userVariableNr, value);
        }

        /// <summary>
        /// releases force brake without safety, can be dangerous; when not used in expected way!
        /// </summary>
        private bool ReleaseBrakeWithoutSafety()
        {
            return _motorCommunication.SetAxisParameter(120, 1);
        }

        /// <summary>
        /// Releases the brake if stopped. If the brake was already applied, then
        /// the speed is set to 10. Else the brake application is suppressed.
        /// </summary>
        private bool ReleaseBrake()
        {
            lock (_motorFunctionObject)
            {
                // In simulation this reads the simulated status, but MoveToAbsDepth and
                // SetTargetDepthVelocity return before reaching this method.
                if (!ReadStatusFlag(out var status))
                {
                    return false;
                }

                // Bit 32 means the brake is applied and bit 64 that it will be applied soon; these
                // are the same bits EvaluationStatusFlag reports.
                var brakeApplied = (status & 32) > 0;
                var brakeAppliedSoon = (status & 64) > 0;

                if (brakeApplied)
                {
                    // Set 10 step/s
                    _motorCommunication.SetVelocity(10);
                    Thread.Sleep(500);
                    if (!ReleaseBrakeWithoutSafety())
                    {
                        return false;
                    }
                }
                else
                {
                    // Suppress brake application with wait time = 0
                    if (brakeAppliedSoon)
                    {
                        // A wait time of 0 keeps the pending brake application from happening; if
                        // neither bit is set, nothing is changed.
                        if (!SetBrakeActualWaitTime(0))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Switche the brake into automatic mode or not.
        /// </summary>
        public bool SwitchBrakeAutomatic(bool enable)
        {
            lock (_motorFunctionObject)
            {
                if (_simulation)
                {
                    // In simulation this toggles the brake state and ignores enable, and returns
                    // the new state instead of a success flag.
                    _simulatedBrakeEnabled = !_simulatedBrakeEnabled;
                    return _simulatedBrakeEnabled;
                }

                // The motor is stopped before the brake mode changes so the brake is never
                // switched while the drum is turning.
                if (!_motorCommunication.MotorStop())
                {
                    _logger.Error("Switch brake automatic error: motor cannot be stopped!");
                    return false;
                }


                if (enable)
                {
                    // Normal automatic mode
                    if (!SetMinSpeedForNoBrake(5))
                    {
                        _logger.Error("Switch brake automatic error: cannot set minimal speed!");
                        return false;
                    }

                    if (!SetBrakeActualWaitTime(50))
                    {
                        _logger.Error("Switch brake automatic error: cannot set wait time!");
                        return false;
                    }
                }
                else
                {
                    // No automatic mode
                    if (!SetMinSpeedForNoBrake(0))
                    {
                        _logger.Error("Switch brake automatic error: cannot set minimal speed!");
                        return false;
                    }

                    if (!ReleaseBrakeWithoutSafety())
                    {
                        _logger.Error("Switch brake automatic error: cannot release brake!");
                        return false;
                    }

                    if (!_motorCommunication.SetTorque(0))
                    {
                        _logger.Error("Switch brake automatic error: cannot set torque!");
                        return false;
                    }
                }


                return true;
            }
        }

        /// <summary>
        /// gets temperature of NTC resistor from on-board motor control
        /// </summary>
        /// <param name="adcChannel">0 - motor, 1 - cable drum</param>
        /// <param name="temperature">temperatur in [°C] </param>
        private bool GetNTCTemperature(int adcChannel, out double temperature)
        {
            if (_simulation)
            {
                // Simulated NTC readings are 45 °C for the motor and 47 °C for the drum.
                temperature = 45 + adcChannel * 2;
                return true;
            }

            // Eval value
            temperature = 0;

            // Get adc value
            if (!_motorCommunication.GIO((byte)adcChannel, 1, out var data))
            {
                return false;
            }

            // The 12-bit ADC count is turned into a voltage on a 5 V reference; a count of 2048
            // gives about 2.5 V.
            double U = 5.0 / 4095 * data;
            // The NTC sits in a divider with a 10 kΩ resistor; 2.5 V gives R = 10 kΩ, while a
            // count of 0 divides by zero and a count of 4095 gives infinity.
            double R = 1e4 / (5.0 / U - 1);
            // Beta equation with B = 3460 at 25 °C, where the constant is 1/298.15; R = 10 kΩ
            // gives 25 °C, which the offset below turns into 11 °C.
            double temp = 1.0 / (0.0033540164346805303 + (Math.Log(R / 10000.0) / 3460.0)) - 273.15;

            // Substract 14°C for calibration
            temp = temp - 14;

            temperature = temp;
            return true;
        }

        /// <summary>
        /// gets the temperature of the motor inside
        /// </summary>
        /// <param name="temperature">temperatur in [°C]</param>
        private bool GetMotorTemperature(out double temperature)
        {
            return GetNTCTemperature(0, out temperature);
        }

        /// <summary>
        /// gets the temperature of the motor driver electronics inside
        /// </summary>
        /// <param name="temperature">temperatur in [°C]</param>
        private bool GetMotorDriverTemperature(out double temperature)
        {
            if (_simulation)
            {
                temperature = 30;
                return true;
            }


            temperature = 0;
            // Axis parameter 221 is read in 10 × °C and scaled to °C.
            if (!_motorCommunication.GetAxisParameter(221, out var temp))
            {
                return false;
            }

            temperature = temp / 10.0;
            return true;
        }

        /// <summary>
        /// gets the temperature of the cable drum inside
        /// </summary>
        /// <param name="temperature">temperatur in [°C]</param>
        private bool GetMotorCableDrumTemperature(out double temperature)
        {
            return GetNTCTemperature(1, out temperature);
        }

        /// <summary>
        /// Gets all temperatures
        /// </summary>
        /// <param name="motorTemperature">temperatur of motor [°C]</param>
        /// <param name="motorDriverTemperature">temperatur of motor driver [°C]</param>
        /// <param name="motorCableDrumTemperature">temperatur of motor cable drum [°C]</param>
        public bool GetAllTemperatures(out double motorTemperature, out double motorDriverTemperature, out double motorCableDrumTemperature)
        {
            lock (_motorFunctionObject)
            {
                motorTemperature = 0;
                motorDriverTemperature = 0;
                motorCableDrumTemperature = 0;

                // Reads stop at the first failure, and the later outputs stay at 0.
                if (!GetMotorTemperature(out motorTemperature))
                {
                    return false;
                }

                if (!GetMotorDriverTemperature(out motorDriverTemperature))
                {
                    return false;
                }

                if (!GetMotorCableDrumTemperature(out motorCableDrumTemperature))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// gets flag whether MotorWithoutError-Flag is set
        /// </summary>
        /// <param name="motorStatus">current motor status</param>
        public static bool IsMotorStatusWithoutError(StatusFlag motorStatus)
        {
            // Brake states and both moving states count as no error.
            return motorStatus == StatusFlag.NoMovement ||
                   motorStatus == StatusFlag.MotorWind ||
                   motorStatus == StatusFlag.MotorUnwind ||
                   motorStatus == StatusFlag.MotorStopBrakeAppliedSoon ||
                   motorStatus == StatusFlag.MotorStopBrakeApplied;
        }

        /// <summary>
        /// Sets state byte of the motor to 0.
        /// </summary>
        public bool ResetStatus()
        {
            lock (_motorFunctionObject)
            {
                if (_simulation)
                {
                    _simulatedStatus = 0;
                    return true;
                }


                return _motorCommunication.SetStateByte(0);
            }
        }

        public double ActualDepth
        {
            get
            {
                lock (_motorCharactersObject)
                {
                    return _actualDepth;
                }
            }
            set
            {
                lock (_motorCharactersObject)
                {
                    _actualDepth = value;
                }
            }
        }

        public double ActualVelocity
        {
            get
            {
                lock (_motorCharactersObject)
                {
                    return _actualVelocity;
                }
            }
            set
            {
                lock (_motorCharactersObject)
                {
                    _actualVelocity = value;
                }
            }
        }

        public StatusFlag ActualStatus
        {
            get
            {
                lock (_motorCharactersObject)
                {
                    return _actualStatus;
                }
            }
            set
            {
                lock (_motorCharactersObject)
                {
                    _actualStatus = value;
                }
            }
        }

        public bool ActualDepthReached
        {
            get
            {
                lock (_motorCharactersObject)
                {
                    return _actualDepthReached;
                }
            }
            set
            {
                lock (_motorCharactersObject)
                {
                    _actualDepthReached = value;
                }
            }
        }

        /// <summary>
        /// Reads the polling flag without a lock.
        /// </summary>
        public bool WithCommunication
        {
            get
            {
                return _continualReadMotorCharacters;
            }
        }

        private double _actualDepth;
        private double _actualVelocity;
        private StatusFlag _actualStatus;
        private bool _actualDepthReached;

        public bool SetTargetDepthVelocity(double velocity)
        {
            lock (_motorFunctionObject)
            {
                if (_simulation)
                {
                    // In simulation the velocity is taken as given, with no conversion and no
                    // brake handling.
                    _simulatedVelocity = velocity;
                    return true;
                }


                var velocity_pos = DepthToPositionVelocity(velocity);

                // The brake is released only for a nonzero speed; a speed that rounds to 0 steps/s
                // just sets the velocity, so the board's automatic brake can apply.
                if (velocity_pos != 0)
                {
                    if (!ReleaseBrake())
                    {
                        return false;
                    }
                }

                return _motorCommunication.SetVelocity(velocity_pos);
            }
        }


        /// <summary>
        /// converts and rounds position value to real depth value [stp --> m]
        /// </summary>
        /// <param name="position">in [stp]</param>
        /// <returns>in [m]</returns>
        private double PositionToDepth(int position)
        {
            return ((double)position / positionToDepthFactor);
        }

        /// <summary>
        /// converts and rounds position value to real depth value [m --> stp]
        /// </summary>
        /// <param name="depth">in [m]</param>
        /// <returns>in [stp]</returns>
        private int DepthToPosition(double depth)
        {
            // Rounded to the nearest step; Convert.ToInt32 throws OverflowException past about 85
            // m.
            return Convert.ToInt32(Math.Round(depth * positionToDepthFactor));
        }

        /// <summary>
        /// converts and rounds position value to real depth value [stp/s --> m/s]
        /// </summary>
        /// <param name="positionVelocity">in [stp/s]</param>
        /// <returns>in [m/s]</returns>
        private double PositionToDepthVelocity(int positionVelocity)
        {
            return ((double)positionVelocity / positionToDepthVelocityFactor);
        }

        /// <summary>
        /// converts and rounds position value to real depth value [m/s --> stp/s]
        /// </summary>
        /// <param name="depthVelocity">in [m/s]</param>
        /// <returns>in [stp/s]</returns>
        private int DepthToPositionVelocity(double depthVelocity)
        {
            // Rounded to whole steps/s, so the speed resolution is 1/23 m/s, about 0.043 m/s.
            return Convert.ToInt32(Math.Round(depthVelocity * positionToDepthVelocityFactor));
        }
    }
}
