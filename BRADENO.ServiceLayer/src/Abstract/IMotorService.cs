namespace BRADENO.ServiceLayer.Abstract;

public interface IMotorService
{
    bool WithCommunication { get; }
    /// <summary>
    /// Depths are in metres, the unit MoveToAbsDepth names.
    /// </summary>
    double ActualDepth { get; set; }
    double ActualVelocity { get; set; }
    /// <summary>
    /// Holds a single StatusFlag, and the enum has no flag values, so two conditions at once cannot
    /// be represented.
    /// </summary>
    StatusFlag ActualStatus { get; set; }

    // true, wenn zuvor mit MotorMoveToAbsDepth eine Positionierung angefordert worden ist und die Fahrt beendet hat. ansonsten wird false geliefert!
    // Wenn kontinuierlich geholt wird (bei Datendisplayz...), wird gepollt, wenn bool von false auf true wechselt, ist die Endposition erreicht. Andernfalls
    // bleibt das aktuelle Ergebnis solange auf false, wie der Ruf von MotorGetStatus schneller erfolgt, als die Motorposition aktualisiert wird.
    bool ActualDepthReached { get; set; }

    /// <summary>
    /// The maximum velocity is an int here, while SetTargetDepthVelocity takes a double for the
    /// running speed.
    /// </summary>
    bool Init(string comPort, int baudRate, int maxDepthVelocity, double maxCurrent, bool motorSimulation = false);

    /// <summary>
    /// This is separate from Init and has its own success result.
    /// </summary>
    bool InitForContinuousMeasurement();

    bool Done();

    void Start();

    bool Stop();

    // Status und Endschalter löschen (Brakefail wird ignoriert)
    bool ResetStatus();

    // setze Position Null (muss vor Verfahren in die Endposition geschehen, nicht wenn Messung abgebrochen wird)
    bool SetZeroPosition();

    // setzt die maximale Geschwindigkeit in Wartstellung
    bool SetMaxVelocity(int maxVelocity);

    //setzt die Dauergeschwindigkeit in Computer- Meter-pro-Sekunde bzw. um. true wenn OK, false wenn Fehler
    bool SetTargetDepthVelocity(double depthVelocity);

    // verfährt ins Ziel (absoluter Wert in m)
    bool MoveToAbsDepth(double targetDepth);

    // stoppt Verfahren (sofort)
    bool StopMovement();

    // Automatische Bremse ist ON oder OFF
    bool SwitchBrakeAutomatic(bool enable);

    // Status der automatischen Brake
    bool AutomaticBrakeStatus(out bool? enabled);

    // alle Motorinternen Temperaturen, wenn Fehler false, sonst true
    bool GetAllTemperatures(out double motorTemperature, out double motorDriverTemperature, out double motorCableDrumTemperature);
}
