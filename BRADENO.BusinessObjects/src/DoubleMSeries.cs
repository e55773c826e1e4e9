/*
 * Holds the settings and progress of a measurement series built from two MSeries: depth, step
 * length, the sequence of measuring rounds, turnover type, orientation, sensors and measured value
 * rows. The State fields are a snapshot of how far a run has got and with which settings. SetState
 * and SetZeigerComplete write them, DeleteMValues and InitializeFrom reset them, and
 * MeasurementState reads them against the current settings to report progress. StepLengthMode
 * decides both how StepLength is forced and which status rules apply. UpdateSensors chooses an
 * evaluation method from the sensor set, and ComputeTurnoverError turns two readings into a
 * formatted, classified display cell.
 */
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Table;
using Omu.ValueInjecter;
using Omu.ValueInjecter.Injections;
using SELDANOR.Drivers;
using DALTEDOR.Sync.Abstract;
using System;
using System.Text;
using BRADENO.BusinessObjects.Abstract;
using Math = System.Math;

namespace BRADENO.BusinessObjects;

public class DoubleMSeries : BaseSyncableObject, ILannelioObject, ISyncable
{
    public override string ToString()
    {
        return $"MSeries {GlobalId}";
    }
    public DoubleMSeries() { }
    /// <summary>
    /// Sets only the four identifiers. MSeries1 and MSeries2 stay null and SetDefaults is not
    /// called.
    /// </summary>
    public DoubleMSeries(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId)
    {
        this.CompanyGlobalId = companyGlobalId;
        this.ProjectGlobalId = projectGlobalId;
        this.MLevelGlobalId = mLevelGlobalId;
        this.GlobalId = mSeriesGlobalId;
    }
    /// <summary>
    /// Only the two-argument constructor assigns these two series.
    /// </summary>
    public MSeries MSeries1;
    public MSeries MSeries2;
    public DateTime EndDate { get; set; } = DateTime.MinValue;
    public string User { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public int ContinuousMeasurementVelocity { get; set; } = 10;
    /// <summary>
    /// Nenndurchmesser des Bohrlochs in mm
    /// Default: 86
    /// </summary>
    public double NominalBoreDiameter { get; set; } = 86;
    public Sensors Sensors { get; set; } = new Sensors();
    public MValues MValues { get; set; } = new MValues();
    /// <summary>
    /// Stores both series exactly as given, null included, then calls SetDefaults. Its body is
    /// empty, so nothing else is derived from the two series.
    /// </summary>
    public DoubleMSeries(MSeries MSeries1, MSeries MSeries2)
    {
        this.MSeries1 = MSeries1;
        this.MSeries2 = MSeries2;

        SetDefaults();
    }

    public void SetDefaults()
    {
    }
    public string Name { get; set; }
    public DateTime Date { get; set; }
    public Orientierung Orientation { get; set; }
    public bool UseB0 { get; set; }
    public double StepLength { get; set; }
    public double Depth { get; set; }
    public bool IsZeroMeasurement { get; set; }
    public EvaluationMethod EvaluationMethod { get; set; }
    public MPMessfolge MeasuringSequence { get; set; }
    public MPUmschlagtyp TurnoverType { get; set; }
    public int StateCurrentMeasurementRound { get; set; }
    public MPMessfolge StateMeasuringSequence { get; set; }
    public double StateDepth { get; set; }
    public double StateStepLength { get; set; }
    public double StateCurrentDepth { get; set; }
    public ContinuousMeasurementState ContinuousMeasurementState { get; set; }
    /// <summary>
    /// Computed on every read from StepLengthMode, the current settings and the State snapshot; no
    /// result is cached.
    /// </summary>
    public MeasurementStates MeasurementState
    {
        get
        {
            switch (this.StepLengthMode)
            {
                case StepLengthMode.Fixed:
                    // Fixed mode tests in order: round 0 gives Empty, then fewer rounds than the
                    // sequence needs gives Incomplete. DetermineNumberOfMeasuringRounds throws for
                    // an unlisted MeasuringSequence, so this getter throws too once a round has
                    // been stored.
                    if (this.StateCurrentMeasurementRound == 0)
                        return MeasurementStates.Empty;
                    if (this.StateCurrentMeasurementRound < DetermineNumberOfMeasuringRounds(this.MeasuringSequence))
                        return MeasurementStates.Incomplete;
                    // Only reached once the stored round has reached the sequence's total. A
                    // sequence changed after the first round then reports Incompatible, while with
                    // fewer rounds stored the earlier test already returned Incomplete.
                    if (this.StateCurrentMeasurementRound > 1 && this.MeasuringSequence != this.StateMeasuringSequence)
                        return MeasurementStates.Incompatible;
                    if (this.StateCurrentMeasurementRound == DetermineNumberOfMeasuringRounds(this.MeasuringSequence))
                    {
                        // A final round marked as 01 is checked against Depth, any other against
                        // StepLength.
                        if (IsCurrentSequence01Sequence(this.MeasuringSequence, this.StateCurrentMeasurementRound))
                        {
                            // Forward example: Depth 10 and StepLength 0.5. A stored depth of 9.5
                            // gives 10 <= 10, so Incomplete. A stored depth of 10 gives 10.5 <=
                            // 10, false, so Complete.
                            if (this.StateCurrentDepth + this.StepLength <= this.Depth)
                                return MeasurementStates.Incomplete;
                            return MeasurementStates.Complete;
                        }
                        else
                        {
                            // in um, damit im else - Zweig Messung erneut gestartet werden kann
                            if (this.StateCurrentDepth - this.StepLength >= this.StepLength)
                                return MeasurementStates.Incomplete;
                            // Reverse example: StepLength 0.5. A stored depth of 1.0 gives 0.5 >=
                            // 0.5, so Incomplete. A stored depth of 0.5 gives 0 >= 0.5, false, so
                            // Complete.
                            return MeasurementStates.Complete;
                        }
                    }
                    // Reached when the stored round exceeds the sequence's total, which counts as
                    // Complete.
                    return MeasurementStates.Complete;
                case StepLengthMode.Variable:
                    // In Variable mode the status depends only on whether any value rows exist;
                    // rounds and stored depth are ignored.
                    if (this.MValues == null || this.MValues.Count == 0)
                        return MeasurementStates.VariableStepLengthEmpty;
                    return MeasurementStates.VariableStepLengthValuesAvailable;
                case StepLengthMode.Continuous: // HKLokal, M - Serie kontinuierlich messen
                    // Cancelled reports Incomplete, and any state not listed falls back to Empty.
                    switch (this.ContinuousMeasurementState)
                    {
                        case ContinuousMeasurementState.Empty:
                            return MeasurementStates.Empty;
                        case ContinuousMeasurementState.Cancelled:
                            return MeasurementStates.Incomplete;
                        case ContinuousMeasurementState.Complete:
                            return MeasurementStates.Complete;
                        default:
                            return MeasurementStates.Empty;
                    }
            }
            // Any StepLengthMode value outside the three cases reports Empty.
            return MeasurementStates.Empty;
        }
    }
    private StepLengthMode _stepLengthMode;
    public StepLengthMode StepLengthMode
    {
        get { return this._stepLengthMode; }
        // Setting the mode rewrites StepLength. Fixed keeps a positive step and replaces zero or a
        // negative value with 0.5, while Variable and Continuous force 0. Assigning the mode after
        // StepLength therefore discards the step length for those two modes.
        set
        {
            this._stepLengthMode = value;
            switch (value)
            {
                case StepLengthMode.Fixed:
                    {
                        if (this.StepLength <= 0)
                            this.StepLength = .5;
                        break;
                    }
                case StepLengthMode.Variable:
                    this.StepLength = 0;
                    break;
                case StepLengthMode.Continuous:
                    this.StepLength = 0;
                    break;
            }
        }
    }
    public double MinDepth { get; set; }
    public int NumberMeasurementFilter { get; set; }
    public double MagneticDeclinationX { get; set; }
    public double MagneticDeclinationY { get; set; }
    public double MagneticDeclinationZ { get; set; }


    /// <summary>
    /// Copies the current sequence, depth and step length into the State fields, together with the
    /// given progress. MeasurementState compares MeasuringSequence against this copy, so later
    /// changes to the sequence show up as Incompatible.
    /// </summary>
    public void SetState(double lastDepth, int lastMeasurementRound)
    {
        this.StateMeasuringSequence = this.MeasuringSequence;
        this.StateCurrentDepth = lastDepth;
        this.StateDepth = this.Depth;
        this.StateStepLength = this.StepLength;
        this.StateCurrentMeasurementRound = lastMeasurementRound;
    }

    /// <summary>
    /// The sensors are updated first because DetectBestEvaluationMethod reads the new set. Any
    /// EvaluationMethod assigned earlier is overwritten.
    /// </summary>
    public void UpdateSensors(Kanalinfo[] kanalinfos)
    {
        this.Sensors.UpdateSensors(kanalinfos);
        this.DetectBestEvaluationMethod();
    }

    /// <summary>
    /// Sets a default, then tests sensor sets in a fixed order where each match overwrites the one
    /// before, so the last matching set wins. Set sizes never shrink down either list, and between
    /// sets of equal size the later one wins. For example, vertical A, B and T match A+B and then
    /// A+T, giving vertAT. UseB0 is true unless BII is present.
    /// </summary>
    public void DetectBestEvaluationMethod()
    {
        // derzeit gilt: horizontal CH+CT => "HT"; vertikal CV+CW+CT+CI+CD => "VABHTDI"; ansonsten das aussagekräftigste Verfahren nehmen
        this.UseB0 = !this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.BII });
        if (this.Orientation == Orientierung.Vertikal)
        {
            // This stays the vertical result when no listed set matches, for example with only H
            // and T present.
            this.EvaluationMethod = EvaluationMethod.vertAB;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.L }))
                this.EvaluationMethod = EvaluationMethod.vertL;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A }))
                this.EvaluationMethod = EvaluationMethod.vertA;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B }))
                this.EvaluationMethod = EvaluationMethod.vertAB;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.T }))
                this.EvaluationMethod = EvaluationMethod.vertAT;
            // E alone already passes this test, so the E+T part never changes the result.
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.E, Sensortyp.T }) || this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.E }))
                this.EvaluationMethod = EvaluationMethod.vertET;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.L, Sensortyp.T }))
                this.EvaluationMethod = EvaluationMethod.vertLT;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.V }))
                this.EvaluationMethod = EvaluationMethod.vertABV;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.E, Sensortyp.H, Sensortyp.T }))
                this.EvaluationMethod = EvaluationMethod.vertET;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.T, Sensortyp.E }))
                this.EvaluationMethod = EvaluationMethod.vertABET;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.L, Sensortyp.T }))
                this.EvaluationMethod = EvaluationMethod.vertABLT;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T }))
                this.EvaluationMethod = EvaluationMethod.vertABHT;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.E }))
                this.EvaluationMethod = EvaluationMethod.vertABHTE;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I }))
                this.EvaluationMethod = EvaluationMethod.vertABHTDI;
            // The calibration sets need all of K1 to K4, or all of K1 to K8. With only some K
            // sensors present, the result stays at the last matching set without them.
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4 }))
                this.EvaluationMethod = EvaluationMethod.vertABHTKal4Pkt;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4 }))
                this.EvaluationMethod = EvaluationMethod.vertABHTDIKal4Pkt;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4, Sensortyp.K5, Sensortyp.K6, Sensortyp.K7, Sensortyp.K8 }))
                this.EvaluationMethod = EvaluationMethod.vertABHTKal8Pkt;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4, Sensortyp.K5, Sensortyp.K6, Sensortyp.K7, Sensortyp.K8 }))
                this.EvaluationMethod = EvaluationMethod.vertABHTDIKal8Pkt;
        }
        else
        {
            // Every orientation other than Vertikal uses these horizontal rules, starting from
            // horizHT.
            this.EvaluationMethod = EvaluationMethod.horizHT;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.S }))
                this.EvaluationMethod = EvaluationMethod.horizS;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.H }))
                this.EvaluationMethod = EvaluationMethod.horizH;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.H, Sensortyp.HII }))
                this.EvaluationMethod = EvaluationMethod.horizHH;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.H, Sensortyp.T }))
                this.EvaluationMethod = EvaluationMethod.horizHT;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.S, Sensortyp.T }))
                this.EvaluationMethod = EvaluationMethod.horizST;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.E, Sensortyp.H, Sensortyp.T }))
                this.EvaluationMethod = EvaluationMethod.horizEHT;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.T, Sensortyp.E }))
                this.EvaluationMethod = EvaluationMethod.horizABET;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T }))
                this.EvaluationMethod = EvaluationMethod.horizABHT;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.E }))
                this.EvaluationMethod = EvaluationMethod.horizABHTE;
            // The XY and DI sets both have six sensors. When both pairs are present, the DI test
            // comes later and wins.
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.X, Sensortyp.Y }))
                this.EvaluationMethod = EvaluationMethod.horizABHTXY;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I }))
                this.EvaluationMethod = EvaluationMethod.horizABHTDI;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4 }))
                this.EvaluationMethod = EvaluationMethod.horizABHTKal4Pkt;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4 }))
                this.EvaluationMethod = EvaluationMethod.horizABHTDIKal4Pkt;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4, Sensortyp.K5, Sensortyp.K6, Sensortyp.K7, Sensortyp.K8 }))
                this.EvaluationMethod = EvaluationMethod.horizABHTKal8Pkt;
            if (this.Sensors.ContainsAll(new Sensortyp[] { Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4, Sensortyp.K5, Sensortyp.K6, Sensortyp.K7, Sensortyp.K8 }))
                this.EvaluationMethod = EvaluationMethod.horizABHTDIKal8Pkt;
        }
    }

    /// <summary>
    /// Throws for any sequence not listed. MeasurementState and SetZeigerComplete pass
    /// MeasuringSequence straight in, so an unlisted sequence makes them throw as well.
    /// </summary>
    public static int DetermineNumberOfMeasuringRounds(MPMessfolge sequence)
    {
        switch (sequence)
        {
            case MPMessfolge.mf01:
            case MPMessfolge.mf10:
                return 1;
            case MPMessfolge.mf01u01:
            case MPMessfolge.mf01u10:
            case MPMessfolge.mf10u10:
            case MPMessfolge.mf10u01:
                return 2;
            case MPMessfolge.mf0101u0101:
            case MPMessfolge.mf0110u0110:
            case MPMessfolge.mf1010u1010:
            case MPMessfolge.mf1001u1001:
            case MPMessfolge.mf01u01_01u01:
            case MPMessfolge.mf01u01_10u10:
            case MPMessfolge.mf10u10_10u10:
            case MPMessfolge.mf10u10_01u01:
                return 4;
            default:
                throw new ArgumentOutOfRangeException(nameof(sequence));
        }
    }

    /// <summary>
    /// For rounds 1 to 4, tells whether the given round is listed for the sequence.
    /// MeasurementState and SetZeigerComplete treat true as a pass that ends at Depth and false as
    /// one that ends at StepLength. For example, mf01u10 gives true for round 1 and false for round
    /// 2.
    /// </summary>
    public static bool IsCurrentSequence01Sequence(MPMessfolge sequence, int measurementNumber)
    {
        switch (measurementNumber)
        {
            case 1:
                return (sequence == MPMessfolge.mf01 || sequence == MPMessfolge.mf01u01 || sequence == MPMessfolge.mf01u10 || sequence == MPMessfolge.mf0101u0101 || sequence == MPMessfolge.mf0110u0110 || sequence == MPMessfolge.mf01u01_01u01 || sequence == MPMessfolge.mf01u01_10u10);
            case 2:
                return (sequence == MPMessfolge.mf01u01 || sequence == MPMessfolge.mf10u01 || sequence == MPMessfolge.mf0101u0101 || sequence == MPMessfolge.mf01u01_01u01 || sequence == MPMessfolge.mf01u01_10u10 || sequence == MPMessfolge.mf1001u1001);
            case 3:
                return (sequence == MPMessfolge.mf0101u0101 || sequence == MPMessfolge.mf0110u0110 || sequence == MPMessfolge.mf01u01_01u01 || sequence == MPMessfolge.mf10u10_01u01);
            case 4:
                return (sequence == MPMessfolge.mf0101u0101 || sequence == MPMessfolge.mf01u01_01u01 || sequence == MPMessfolge.mf1001u1001 || sequence == MPMessfolge.mf10u10_01u01);
            // Any other round number, including 0 or 5, returns true, so such a round is handled
            // as ending at Depth.
            default:
                return true;
        }
    }

    public void CreateEmptyMValueRows()
    {
        this.MValues.Clear();
        // Creates one empty row per step from StepLength up to Depth: Depth 2 and StepLength 0.5
        // give rows at 0.5, 1.0, 1.5 and 2.0. A Depth below StepLength gives no rows. The depth >
        // 0 test stops the loop at once when StepLength is zero or negative, as Variable and
        // Continuous modes set it, so the loop cannot run forever.
        for (var depth = this.StepLength; depth <= this.Depth && depth > 0; depth += this.StepLength)
            this.MValues.Add(new MValueRow(depth));
    }

    /// <summary>
    /// Entferne alle Messwerte
    /// </summary>
    public void DeleteMValues()
    {
        // Fixed mode gets blank rows again, while the other modes are left with no rows.
        // StateCurrentDepth is kept, yet resetting the round and the continuous state makes
        // MeasurementState report Empty in Fixed and Continuous modes.
        if (this.StepLengthMode == StepLengthMode.Fixed)
            this.CreateEmptyMValueRows();
        else
            this.MValues.Clear();
        this.StateCurrentMeasurementRound = 0;
        this.ContinuousMeasurementState = ContinuousMeasurementState.Empty;
    }

    /// <summary>
    /// Zeigerinitialisierung auf fertig = letzte Runde; 
    /// 01 Folge = Tiefe; sonst = raus mit einem
    /// </summary>
    public void SetZeigerComplete()
    {
        // With a positive StepLength, MeasurementState reports Complete in Fixed mode after these
        // assignments. A forward end gives Depth + StepLength <= Depth, which is false. A reverse
        // end gives StepLength - StepLength >= StepLength, which is false.
        var cm = DetermineNumberOfMeasuringRounds(this.MeasuringSequence);
        this.StateCurrentMeasurementRound = cm;
        this.StateMeasuringSequence = this.MeasuringSequence;

        if (IsCurrentSequence01Sequence(this.MeasuringSequence, cm))
            this.StateCurrentDepth = this.Depth;
        else
            this.StateCurrentDepth = this.StepLength;

        this.StateDepth = this.Depth;
        this.StateStepLength = this.StepLength;
    }

    /// <summary>
    /// Only clears the rows, without rebuilding Fixed-mode rows or touching the progress fields as
    /// DeleteMValues does.
    /// </summary>
    void DeleteMValueRows()
    {
        this.MValues.Clear();
    }

    /// <summary>
    /// Copies same-named properties from ms with ValueInjecter, skipping the listed id, sync
    /// bookkeeping, IsZeroMeasurement and Date, so this object keeps its own GlobalId. It then
    /// empties values and sensors and resets the round, depth and continuous state.
    /// StateMeasuringSequence, StateDepth and StateStepLength are not reset.
    /// </summary>
    public void InitializeFrom(MSeries ms)
    {
        StaticValueInjecter.InjectFrom(this, new LoopInjection(new[] {
                "GlobalId", "CreateReplica", "CreateTicks", "UpdateReplica", "UpdateTicks", "DeleteReplica", "DeletionDate", "Deleted",
                "IsZeroMeasurement", "Date" }), ms);


        this.IsZeroMeasurement = false;
        this.DeleteMValueRows();
        this.Sensors.Clear();
        this.StateCurrentDepth = 0;
        this.StateCurrentMeasurementRound = 0;
        this.ContinuousMeasurementState = ContinuousMeasurementState.Empty;
    }

    /// <summary>
    /// Bereich -99 bis +99; 
    /// Rückgabewert "--" bei Wert außerhalb des gültigen Bereichs: Statusmassage aus SB und Sb42
    /// </summary>
    public DataCell ComputeTurnoverError(double firstValue, double secondValue, Sensor sensor, int errorLimit = 99)
    {
        // c is the factor applied to the second reading, taken from the sensor class for the
        // turnover type and orientation. A value of 0 marks a combination with no turnover error.
        // An orientation other than the two listed leaves c at 1.
        var c = 1D;
        switch (this.TurnoverType)
        {
            case MPUmschlagtyp.us180Grad:
                switch (this.Orientation)
                {
                    case Orientierung.Vertikal:
                        c = sensor.Sensorclass.VertUmschlag180GradVorzeichen;
                        break;
                    case Orientierung.Horizontal:
                        c = sensor.Sensorclass.HorizUmschlag180GradVorzeichen;
                        break;
                }
                break;
            case MPUmschlagtyp.us180GradSchrittw:
                switch (this.Orientation)
                {
                    case Orientierung.Vertikal:
                        c = sensor.Sensorclass.VertUmschlag180GradSchrittwVorzeichen;
                        break;
                    case Orientierung.Horizontal:
                        c = 0;
                        break;
                }
                break;
            case MPUmschlagtyp.us90Gradlinks:
                switch (this.Orientation)
                {
                    case Orientierung.Vertikal:
                        c = 0D;
                        break;
                    case Orientierung.Horizontal:
                        c = sensor.Sensorclass.HorizUmschlag90GradlinksVorzeichen;
                        break;
                }
                break;
            case MPUmschlagtyp.usAnschlussvert:
                switch (this.Orientation)
                {
                    case Orientierung.Vertikal:
                        c = 0D;
                        break;
                    case Orientierung.Horizontal:
                        c = sensor.Sensorclass.HorizUmschlagAnschlussvertVorzeichen;
                        break;
                }
                break;
            case MPUmschlagtyp.usKeiner:
                switch (this.Orientation)
                {
                    case Orientierung.Vertikal:
                        c = 1; // Blindumschlag vertical kann angezeigt werden; für alle Messungen bis dato habe ich aber nicht angezeigt
                        break;
                    case Orientierung.Horizontal:
                        c = 1; // Blindumschlag horizontal wird im Handbuch beschrieben, aber die Berechnung von Wert und Statuswert als Warnung wird nirgends beschrieben
                        // in der Datei "SB42GK.pas" der Delphi - Messsoftware wird er nicht beachtet.
                        break;
                }
                break;
            default:
                c = 0D;
                break;
        }
        // Returns before the sensor's DisplayFactor is read, with no classification.
        if (c == 0)
            return new DataCell("--");
        // Example: first 0.30 and second 0.10 give |0.30 - 0.10| / 2 = 0.10 with c = 1, and |0.30
        // + 0.10| / 2 = 0.20 with c = -1. DisplayFactor then scales the result.
        var fehler = Math.Abs(firstValue - c * secondValue) / 2;
        fehler *= sensor.Sensorclass.DisplayFactor;
        var classification = ValueClassifications.None;
        // The thresholds apply to the scaled value and ignore DisplayDigits. A value of 25 passes
        // both tests and ends as Alert.
        if (fehler > 10)
            classification = ValueClassifications.Warning;
        if (fehler > 20)
            classification = ValueClassifications.Alert;
        var displayDigits = sensor.Sensorclass.DisplayDigits;
        var formatstring = new StringBuilder("0.", 20);
        // Each display digit also divides the limit by ten, e.g. 2 digits turn 99 into 0.99.
        var limit = (double)errorLimit;
        for (var i = 0; i < displayDigits; i++)
        {
            formatstring.Append("0");
            limit /= 10;
        }
        // Example: DisplayDigits 2 gives format 0.00 and limit 0.99, so 0.10 shows as 0.10 and 1.5
        // shows as **. Any value above 10 then shows as ** while keeping its Warning or Alert
        // classification.
        if (fehler < limit)
            return new DataCell(fehler.ToString(formatstring.ToString()), classification);
        return new DataCell("**", classification);
    }
    /// <summary>
    /// The four-argument constructor sets these three ids together with GlobalId.
    /// </summary>
    public Guid CompanyGlobalId { get; set; }
    public Guid ProjectGlobalId { get; set; }
    public Guid MLevelGlobalId { get; set; }
}
