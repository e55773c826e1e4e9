/*
 * Holds one measurement series: its settings (orientation, depth, step length, measuring sequence,
 * turnover type), its sensor set, a table of value rows keyed by depth, and the progress of the
 * last recorded round. MeasurementState works out a status from StepLengthMode. Variable mode
 * looks only at whether rows exist. Continuous mode maps ContinuousMeasurementState. Any other
 * mode compares the stored round and depth with the configured sequence. SetState,
 * SetZeigerComplete, DeleteMValues and InitializeFrom write the State* fields that
 * MeasurementState reads. UpdateSensors refreshes the sensors and then chooses an evaluation
 * method from the sensor types present. ComputeTurnoverError turns two readings into a formatted,
 * classified display cell.
 */
using System;
using BRADENO.BusinessObjects.Abstract;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Table;
using Newtonsoft.Json;
using Omu.ValueInjecter;
using Omu.ValueInjecter.Injections;
using SELDANOR.Drivers;
using DALTEDOR.Sync.Abstract;

namespace BRADENO.BusinessObjects
{
    public class MSeries : BaseSyncableObject, ILannelioObject
    {

        public override string ToString()
        {
            return $"MSeries {GlobalId}";
        }

        #region LannelioBookConform

        /// <summary>
        /// Identity of the owning company, project and level; the four-argument constructor sets
        /// these together with GlobalId.
        /// </summary>
        public Guid CompanyGlobalId
        {
            get; set;
        }

        public Guid ProjectGlobalId
        {
            get; set;
        }

        public Guid MLevelGlobalId
        {
            get; set;
        }


        /// <summary>
        /// Starts at DateTime.MinValue, while User and Description start as empty strings, so a new
        /// series has no null text here until a caller assigns null.
        /// </summary>
        public DateTime EndDate
        {
            get; set;
        } = DateTime.MinValue;

        public string User
        {
            get; set;
        } = string.Empty;

        public string Description
        {
            get; set;
        } = string.Empty;
        #endregion

        #region Database


        public string Name
        {
            get; set;
        }

        /// <summary>
        /// Date is excluded from the InitializeFrom copy, so a series initialized from another
        /// keeps its own date.
        /// </summary>
        public DateTime Date
        {
            get; set;
        }

        public Orientierung Orientation
        {
            get; set;
        }

        public bool UseB0
        {
            get; set;
        }

        public double StepLength
        {
            get; set;
        }

        public double Depth
        {
            get; set;
        }

        /// <summary>
        /// Excluded from the InitializeFrom copy and then forced to false there, so a series
        /// initialized from another never starts as a zero measurement.
        /// </summary>
        public bool IsZeroMeasurement
        {
            get; set;
        }

        public EvaluationMethod EvaluationMethod
        {
            get; set;
        }

        /// <summary>
        /// Sensors and MValues start as empty instances, so UpdateSensors, DeleteMValues and
        /// CreateEmptyMValueRows can use them straight away; the setters still accept null, which
        /// is why MeasurementState checks MValues for null.
        /// </summary>
        public Sensors Sensors { get; set; } = new Sensors();

        public MValues MValues { get; set; } = [];

        public MPMessfolge MeasuringSequence
        {
            get; set;
        }

        public MPUmschlagtyp TurnoverType
        {
            get; set;
        }

        /// <summary>
        /// These are only defaults for a new series (velocity 10, bore diameter 86); nothing else
        /// in this class reads or changes them.
        /// </summary>
        public int ContinuousMeasurementVelocity
        {
            get; set;
        } = 10;

        public double NominalBoreDiameter
        {
            get; set;
        } = 86;

        /// <summary>
        /// Number of the last recorded round, 0 meaning nothing has been recorded yet; in the
        /// round-based path MeasurementState reports Empty at 0, and DeleteMValues and
        /// InitializeFrom reset it to 0.
        /// </summary>
        public int StateCurrentMeasurementRound
        {
            get; set;
        }

        /// <summary>
        /// Snapshot of the sequence that was active when the state was last written by SetState or
        /// SetZeigerComplete; MeasurementState compares it with the live MeasuringSequence to
        /// report Incompatible.
        /// </summary>
        public MPMessfolge StateMeasuringSequence
        {
            get; set;
        }

        public double StateDepth
        {
            get; set;
        }

        public double StateStepLength
        {
            get; set;
        }

        /// <summary>
        /// Depth reached in the last recorded round; on the final round MeasurementState uses it to
        /// decide whether one more step still fits.
        /// </summary>
        public double StateCurrentDepth
        {
            get; set;
        }

        /// <summary>
        /// Used by MeasurementState only in Continuous mode; DeleteMValues and InitializeFrom reset
        /// it to Empty.
        /// </summary>
        public ContinuousMeasurementState ContinuousMeasurementState
        {
            get; set;
        }

        /// <summary>
        /// Computed on every read and never stored, so any change to mode, rows, sequence or state
        /// fields shows up at once.
        /// </summary>
        public MeasurementStates MeasurementState
        {
            get
            {
                // Only Variable and Continuous are handled here; Fixed and any other mode fall
                // through to the round-based checks below.
                switch (StepLengthMode)
                {
                    case StepLengthMode.Variable:

                        // A null row list counts the same as an empty one.
                        if (MValues == null || MValues.Count == 0)
                        {
                            return MeasurementStates.VariableStepLengthEmpty;
                        }

                        return MeasurementStates.VariableStepLengthValuesAvailable;

                    case StepLengthMode.Continuous:

                        switch (ContinuousMeasurementState)
                        {
                            case ContinuousMeasurementState.Empty:

                                return MeasurementStates.Empty;

                            case ContinuousMeasurementState.Cancelled:

                                return MeasurementStates.Incomplete;

                            case ContinuousMeasurementState.Complete:

                                return MeasurementStates.Complete;
                        }
                        // Any continuous state not listed above is reported as Empty.
                        return MeasurementStates.Empty;
                }


                if (StateCurrentMeasurementRound == 0)
                {
                    return MeasurementStates.Empty;
                }

                // Fewer rounds than the sequence needs means Incomplete. For example, mf01u10
                // needs 2 rounds, so a stored round of 1 gives Incomplete. A sequence that
                // DetermineNumberOfMeasuringRounds does not list makes this getter throw.
                if (StateCurrentMeasurementRound < DetermineNumberOfMeasuringRounds(MeasuringSequence))
                {
                    return MeasurementStates.Incomplete;
                }



                // Here the stored round is at least the required count. A round of 1 can only
                // reach this point for a one-round sequence, and then a changed sequence is not
                // reported as Incompatible.
                if (StateCurrentMeasurementRound != 1 && MeasuringSequence != StateMeasuringSequence)
                {
                    return MeasurementStates.Incompatible;
                }

                // On exactly the last round, completeness depends on the depth reached, and
                // IsCurrentSequence01Sequence tells which direction that round ran.
                if (StateCurrentMeasurementRound == DetermineNumberOfMeasuringRounds(MeasuringSequence))
                {
                    // Top-down example: with Depth 10 and StepLength 0.5, a StateCurrentDepth of
                    // 9.5 gives 10.0 <= 10, so the result is Incomplete; at 10.0 the test gives
                    // 10.5 > 10, so the result is Complete.
                    if (IsCurrentSequence01Sequence(MeasuringSequence, StateCurrentMeasurementRound))
                    {
                        // Messung von oben nach unten
                        if (StateCurrentDepth + StepLength <= Depth)
                        {
                            return MeasurementStates.Incomplete;
                        }
                        return MeasurementStates.Complete;
                    }
                    // Messung von unten nach oben
                    if (StateCurrentDepth - StepLength >= StepLength)
                    {
                        // Bottom-up example: with StepLength 0.5, a StateCurrentDepth of 1.0 gives
                        // 0.5 >= 0.5, so a step remains; at 0.5 the test gives 0 < 0.5, so the
                        // result is Complete.
                        return MeasurementStates.Incomplete;
                    }
                    return MeasurementStates.Complete;
                }
                // A stored round above the required count is treated as finished.
                return MeasurementStates.Complete;
            }
        }

        /// <summary>
        /// Setting the mode also changes StepLength. If StepLength is assigned after the mode, that
        /// later value replaces this adjustment.
        /// </summary>
        public StepLengthMode StepLengthMode
        {
            get
            {
                return _stepLengthMode;
            }

            set
            {
                _stepLengthMode = value;

                switch (value)
                {
                    case StepLengthMode.Fixed:

                        // Setze die StepLength auf 0.5m, falls keine StepLength definiert wurde.
                        if (StepLength <= 0)
                        {
                            // A positive step length is kept, and anything at or below zero
                            // becomes 0.5.
                            StepLength = 0.5;
                        }
                        break;

                    case StepLengthMode.Variable:

                        // A step length of 0 makes CreateEmptyMValueRows build no rows, because
                        // its loop requires a depth above 0.
                        StepLength = 0;
                        break;

                    case StepLengthMode.Continuous:

                        // Vorerst keine Step-Länge bei kontinuierlicher Messung.
                        StepLength = 0;
                        break;
                }

            }
        }

        public double MinDepth
        {
            get; set;
        }

        public int NumberMeasurementFilter
        {
            get; set;
        }

        public double MagneticDeclinationX
        {
            get; set;
        }

        public double MagneticDeclinationY
        {
            get; set;
        }

        public double MagneticDeclinationZ
        {
            get; set;
        }


        #endregion


        private StepLengthMode _stepLengthMode;

        public MSeries()
        {
        }

        /// <summary>
        /// GlobalId is set here along with the parent identities; the parameterless constructor
        /// leaves all four at Guid.Empty.
        /// </summary>
        public MSeries(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, Guid mSeriesGlobalId)
        {
            CompanyGlobalId = companyGlobalId;
            ProjectGlobalId = projectGlobalId;
            MLevelGlobalId = mLevelGlobalId;
            GlobalId = mSeriesGlobalId;
        }


        /// <summary>
        /// Records the progress after a round and snapshots the current sequence, depth and step
        /// length, so MeasurementState can later spot a changed sequence.
        /// </summary>
        public void SetState(double lastDepth, int lastMeasurementRound)
        {
            StateMeasuringSequence = MeasuringSequence;
            StateCurrentDepth = lastDepth;
            StateDepth = Depth;
            StateStepLength = StepLength;
            StateCurrentMeasurementRound = lastMeasurementRound;
        }

        /// <summary>
        /// The sensors must be updated first, because DetectBestEvaluationMethod reads them.
        /// </summary>
        public void UpdateSensors(Kanalinfo[] kanalinfos)
        {
            Sensors.UpdateSensors(kanalinfos);
            DetectBestEvaluationMethod();
        }



        /// <summary>
        /// Each check that matches overwrites the previous choice, so the last matching rule wins.
        /// Example for a vertical series: if ContainsAll is true for A, for A+B and for A+T but for
        /// none of the later sets, the default vertAB becomes vertA, then vertAB, and finally
        /// vertAT.
        /// </summary>
        public void DetectBestEvaluationMethod()

        {
            // UseB0 is true whenever ContainsAll does not report BII, independent of the
            // orientation.
            UseB0 = !Sensors.ContainsAll(Sensortyp.BII);

            // Every orientation other than Vertikal goes to the horizontal rules in the else
            // branch.
            if (Orientation == Orientierung.Vertikal)
            {
                // Standard Voreinstellung für vertikale Orientierung.
                EvaluationMethod = EvaluationMethod.vertAB;

                // Es wird ein Sensor mit der Messgröße L verwendet ("bevorzugt")
                if (Sensors.ContainsAll(Sensortyp.L))
                {
                    EvaluationMethod = EvaluationMethod.vertL;
                }

                // Es wird ein Sensor mit der Messgröße A verwendet.
                if (Sensors.ContainsAll(Sensortyp.A))
                {
                    EvaluationMethod = EvaluationMethod.vertA;
                }

                // Es wird Sensor A und Sensor B verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B))
                {
                    EvaluationMethod = EvaluationMethod.vertAB;
                }

                // Es wird Sensor A und Sensor T verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.T))
                {
                    EvaluationMethod = EvaluationMethod.vertAT;
                }

                // Es wird Sensor E und Sensor T verwendet.
                if (Sensors.ContainsAll(Sensortyp.E, Sensortyp.T) || (Sensors.ContainsAll(Sensortyp.E)))
                {
                    EvaluationMethod = EvaluationMethod.vertET;
                }

                // Es wird Sensor L und Sensor T verwendet.
                if (Sensors.ContainsAll(Sensortyp.L, Sensortyp.T))
                {
                    EvaluationMethod = EvaluationMethod.vertLT;
                }

                // Es wird Sensor A, B und V verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.V))
                {
                    EvaluationMethod = EvaluationMethod.vertABV;
                }

                // Es wird Sensor E, H und T verwendet.
                if (Sensors.ContainsAll(Sensortyp.E, Sensortyp.H, Sensortyp.T))
                {
                    EvaluationMethod = EvaluationMethod.vertET;
                }

                // Es wird Sensor A, B, T und E verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.T, Sensortyp.E))
                {
                    EvaluationMethod = EvaluationMethod.vertABET;
                }

                // Es wird Sensor A, B, L und T verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.L, Sensortyp.T))
                {
                    EvaluationMethod = EvaluationMethod.vertABLT;
                }

                // Es wird Sensor A, B, H und T verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T))
                {
                    EvaluationMethod = EvaluationMethod.vertABHT;
                }

                // Es wird Sensor A, B, H, T und E verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.E))
                {
                    EvaluationMethod = EvaluationMethod.vertABHTE;
                }

                // Es wird Sensor A, B, H, T, D und I verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I))
                {
                    EvaluationMethod = EvaluationMethod.vertABHTDI;
                }

                // Es wird Kalibriersensor A, B, H, T, K1, K2, K3 und K4 (4 Punkt aus 8) verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4))
                {
                    EvaluationMethod = EvaluationMethod.vertABHTKal4Pkt;
                }

                // Es wird Kalibriersensor A, B, H, T, D, I, K1, K2, K3 und K4 (4 Punkt aus 8) verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4))
                {
                    EvaluationMethod = EvaluationMethod.vertABHTDIKal4Pkt;
                }

                // Es wird Kalibriersensor A, B, H, T, K1, K2, K3, K4, K5, K6, K7 und K8 (8 Punkt aus 8) verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4, Sensortyp.K5, Sensortyp.K6, Sensortyp.K7, Sensortyp.K8))
                {
                    EvaluationMethod = EvaluationMethod.vertABHTKal8Pkt;
                }

                // Es wird Kalibriersensor A, B, H, T, D, I, K1, K2, K3, K4, K5, K6, K7 und K8 (8 Punkt aus 8) verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4, Sensortyp.K5, Sensortyp.K6, Sensortyp.K7, Sensortyp.K8))
                {
                    EvaluationMethod = EvaluationMethod.vertABHTDIKal8Pkt;
                }
            }
            else
            {
                // Standard Voreinstellung für horizontale Orientierung.
                EvaluationMethod = EvaluationMethod.horizHT;

                // The horizontal rules work the same way: for example, H alone gives horizH, and
                // adding T switches the result back to horizHT.
                if (Sensors.ContainsAll(Sensortyp.S))
                {
                    EvaluationMethod = EvaluationMethod.horizS;
                }

                if (Sensors.ContainsAll(Sensortyp.H))
                {
                    EvaluationMethod = EvaluationMethod.horizH;
                }

                if (Sensors.ContainsAll(Sensortyp.H, Sensortyp.HII))
                {
                    EvaluationMethod = EvaluationMethod.horizHH;
                }

                if (Sensors.ContainsAll(Sensortyp.H, Sensortyp.T))
                {
                    EvaluationMethod = EvaluationMethod.horizHT;
                }

                if (Sensors.ContainsAll(Sensortyp.S, Sensortyp.T))
                {
                    // Es wird Sensor S und Sensor T verwendet.
                    EvaluationMethod = EvaluationMethod.horizST;
                }

                if (Sensors.ContainsAll(Sensortyp.E, Sensortyp.H, Sensortyp.T))
                {
                    EvaluationMethod = EvaluationMethod.horizEHT;
                }

                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.T, Sensortyp.E))
                {
                    EvaluationMethod = EvaluationMethod.horizABET;
                }

                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T))
                {
                    EvaluationMethod = EvaluationMethod.horizABHT;
                }

                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.E))
                {
                    EvaluationMethod = EvaluationMethod.horizABHTE;
                }

                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.X, Sensortyp.Y))
                {
                    EvaluationMethod = EvaluationMethod.horizABHTXY;
                }

                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I))
                {
                    EvaluationMethod = EvaluationMethod.horizABHTDI;
                }

                // Es wird Kalibriersensor A, B, H, T, K1, K2, K3 und K4 (4 Punkt aus 8) verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4))
                {
                    EvaluationMethod = EvaluationMethod.horizABHTKal4Pkt;
                }

                // Es wird Kalibriersensor A, B, H, T, D, I, K1, K2, K3 und K4 (4 Punkt aus 8) verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4))
                {
                    EvaluationMethod = EvaluationMethod.horizABHTDIKal4Pkt;
                }

                // Es wird Kalibriersensor A, B, H, T, K1, K2, K3, K4, K5, K6, K7 und K8 (8 Punkt aus 8) verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4, Sensortyp.K5, Sensortyp.K6, Sensortyp.K7, Sensortyp.K8))
                {
                    EvaluationMethod = EvaluationMethod.horizABHTKal8Pkt;
                }

                // Es wird Kalibriersensor A, B, H, T, D, I, K1, K2, K3, K4, K5, K6, K7 und K8 (8 Punkt aus 8) verwendet.
                if (Sensors.ContainsAll(Sensortyp.A, Sensortyp.B, Sensortyp.H, Sensortyp.T, Sensortyp.D, Sensortyp.I, Sensortyp.K1, Sensortyp.K2, Sensortyp.K3, Sensortyp.K4, Sensortyp.K5, Sensortyp.K6, Sensortyp.K7, Sensortyp.K8))
                {
                    EvaluationMethod = EvaluationMethod.horizABHTDIKal8Pkt;
                }

            }
        }

        /// <summary>
        /// Maps a sequence to the number of rounds it needs, which is 1, 2 or 4; MeasurementState
        /// and SetZeigerComplete compare the stored round with this count.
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

                    // Sequences not listed throw, and that exception passes through
                    // MeasurementState and SetZeigerComplete.
                    throw new ArgumentOutOfRangeException(nameof(sequence));
            }
        }

        /// <summary>
        /// Tells whether a given round of a sequence is a top-down pass, which MeasurementState and
        /// SetZeigerComplete use to pick the depth test. Example: mf10u01 gives false for round 1
        /// and true for round 2.
        /// </summary>
        public static bool IsCurrentSequence01Sequence(MPMessfolge sequence, int measurementNumber)
        {
            switch (measurementNumber)
            {
                case 1:

                    return
                        sequence == MPMessfolge.mf01 ||
                        sequence == MPMessfolge.mf01u01 ||
                        sequence == MPMessfolge.mf01u10 ||

                        sequence == MPMessfolge.mf0101u0101 ||
                        sequence == MPMessfolge.mf01u01_01u01 ||

                        sequence == MPMessfolge.mf01u01_10u10 ||
                        sequence == MPMessfolge.mf0110u0110;

                case 2:

                    switch (sequence)
                    {
                        case MPMessfolge.mf01u01:
                        case MPMessfolge.mf0101u0101:
                        case MPMessfolge.mf01u01_10u10:
                        case MPMessfolge.mf01u01_01u01:

                        case MPMessfolge.mf10u01:
                        case MPMessfolge.mf1001u1001:

                            return true;
                    }
                    return false;

                case 3:

                    return

                        sequence == MPMessfolge.mf01u01_01u01 ||
                        sequence == MPMessfolge.mf0110u0110 ||
                        sequence == MPMessfolge.mf0101u0101 ||

                        sequence == MPMessfolge.mf10u10_01u01;

                case 4:

                    switch (sequence)
                    {
                        case MPMessfolge.mf01u01_01u01:
                        case MPMessfolge.mf0101u0101:

                        case MPMessfolge.mf1001u1001:
                        case MPMessfolge.mf10u10_01u01:

                            return true;
                    }

                    return false;


                default:

                    // Round numbers outside 1 to 4, including 0, are treated as top-down.
                    return true;
            }
        }

        /// <summary>
        /// Rebuilds the rows from scratch at StepLength, 2·StepLength and so on up to Depth.
        /// Example: StepLength 0.5 and Depth 2 give the rows 0.5, 1.0, 1.5 and 2.0.
        /// </summary>
        public void CreateEmptyMValueRows()
        {
            MValues.Clear();

            // The check tiefe > 0 ends the loop at once when StepLength is 0 or negative, which
            // leaves an empty list instead of looping forever.
            for (var tiefe = StepLength;tiefe <= Depth && tiefe > 0; tiefe += StepLength)
            {
                MValues.Add(new MValueRow(tiefe));
            }
        }

        /// <summary>
        /// Fixed mode keeps the depth grid with zeroed values. The other modes drop all rows. All
        /// modes reset the round counter and the continuous state.
        /// </summary>
        public void DeleteMValues()
        {
            switch (StepLengthMode)
            {
                // The rows are rebuilt from the current StepLength and Depth, so the depth grid
                // follows the current settings rather than the old rows.
                case StepLengthMode.Fixed:

                    // Setze alle bisher aufgezeichneten Messwerte auf Null.
                    CreateEmptyMValueRows();
                    break;

                case StepLengthMode.Variable:

                    MValues.Clear();
                    break;

                case StepLengthMode.Continuous:

                    MValues.Clear();
                    break;
            }

            StateCurrentMeasurementRound = 0;
            ContinuousMeasurementState = ContinuousMeasurementState.Empty;
        }

        /// <summary>
        /// Marks the round-based progress as finished: the round is set to the required count, and
        /// the current depth is placed at the end of the last pass (Depth for top-down, StepLength
        /// for bottom-up), so MeasurementState then returns Complete for any positive StepLength.
        /// </summary>
        public void SetZeigerComplete()
        {
            var max = DetermineNumberOfMeasuringRounds(MeasuringSequence);
            StateCurrentMeasurementRound = max;
            StateMeasuringSequence = MeasuringSequence;

            if (IsCurrentSequence01Sequence(MeasuringSequence, max))
            {
                StateCurrentDepth = Depth;
            }
            else
            {
                StateCurrentDepth = StepLength;
            }
            StateDepth = Depth;
            StateStepLength = StepLength;
        }

        /// <summary>
        /// Unlike DeleteMValues, this clears the rows whatever the mode is and leaves the round and
        /// continuous state as they are.
        /// </summary>
        private void DeleteMValueRows()
        {
            MValues.Clear();
        }

        /// <summary>
        /// Copies the settings of another series through a ValueInjecter LoopInjection that skips
        /// the listed property names: identity and sync bookkeeping, IsZeroMeasurement, Date,
        /// Sensors and MValues. Sensors and MValues therefore keep this series' own instances,
        /// which are then emptied rather than shared with the source.
        /// </summary>
        public void InitializeFrom(MSeries ms)
        {
            this.InjectFrom(new LoopInjection(new[] { "GlobalId", "CreateReplica", "CreateTicks", "UpdateReplica", "UpdateTicks", "DeleteReplica", "DeletionDate", "Deleted", "IsZeroMeasurement", "Date", "Sensors", "MValues" }), ms);

            IsZeroMeasurement = false;


            // The copied State* fields are only partly reset: round, current depth and continuous
            // state are cleared, while StateMeasuringSequence, StateDepth and StateStepLength keep
            // the copied values.
            DeleteMValueRows();
            Sensors.Clear();
            StateCurrentDepth = 0;
            StateCurrentMeasurementRound = 0;
            ContinuousMeasurementState = ContinuousMeasurementState.Empty;
        }




        /// <summary>
        /// A sign factor is chosen from TurnoverType, Orientation and the sensor class. A factor of
        /// 0 means the combination has no turnover error. Otherwise the error is half of |first −
        /// sign·second|, scaled by DisplayFactor. Example: first 3, second −2 and sign −1 give |3 −
        /// 2| / 2 = 0.5.
        /// </summary>
        public DataCell ComputeTurnoverError(double firstValue, double secondValue, Sensor sensor, int errorLimit = 99)
        {
            var vorzeichen = 1.0;

            switch (TurnoverType)
            {
                case MPUmschlagtyp.us180Grad:

                    // If Orientation is neither Vertikal nor Horizontal, no inner case matches and
                    // the sign stays at its initial 1.0.
                    switch (Orientation)
                    {
                        case Orientierung.Vertikal:

                            vorzeichen = sensor.Sensorclass.VertUmschlag180GradVorzeichen;
                            break;

                        case Orientierung.Horizontal:

                            vorzeichen = sensor.Sensorclass.HorizUmschlag180GradVorzeichen;
                            break;
                    }

                    break;

                case MPUmschlagtyp.us180GradSchrittw:

                    switch (Orientation)
                    {
                        case Orientierung.Vertikal:

                            vorzeichen = sensor.Sensorclass.VertUmschlag180GradSchrittwVorzeichen;
                            break;

                        case Orientierung.Horizontal:

                            vorzeichen = 0.0;
                            break;
                    }

                    break;

                case MPUmschlagtyp.us90Gradlinks:

                    switch (Orientation)
                    {
                        case Orientierung.Vertikal:

                            vorzeichen = 0.0;
                            break;

                        case Orientierung.Horizontal:

                            vorzeichen = sensor.Sensorclass.HorizUmschlag90GradlinksVorzeichen;
                            break;
                    }

                    break;

                case MPUmschlagtyp.usAnschlussvert:

                    switch (Orientation)
                    {
                        case Orientierung.Vertikal:

                            vorzeichen = 0.0;
                            break;

                        case Orientierung.Horizontal:

                            vorzeichen = sensor.Sensorclass.HorizUmschlagAnschlussvertVorzeichen;
                            break;
                    }

                    break;

                case MPUmschlagtyp.usKeiner:

                    switch (Orientation)
                    {
                        case Orientierung.Vertikal:

                            vorzeichen = 1.0;
                            break;

                        case Orientierung.Horizontal:

                            vorzeichen = 1.0;
                            break;


                    }

                    break;

                default:

                    // Any turnover type not listed gives a sign of 0, which produces the "--"
                    // cell.
                    vorzeichen = 0.0;
                    break;
            }


            // The display cell is "--" without a classification.
            if (vorzeichen == 0)
            {
                return new DataCell("--");
            }

            var fehler = Math.Abs(firstValue - vorzeichen * secondValue) / 2;

            fehler *= sensor.Sensorclass.DisplayFactor;

            // The thresholds apply to the value after scaling: above 10 is Warning, above 20 is
            // Alert, and exactly 10 stays None.
            var classification = ValueClassifications.None;
            if (fehler > 10)
            {
                classification = ValueClassifications.Warning;
            }
            if (fehler > 20)
            {
                classification = ValueClassifications.Alert;
            }

            var digits = sensor.Sensorclass.DisplayDigits;

            var sb = new System.Text.StringBuilder("0.", 20);

            // Each display digit divides the limit by 10. Example: the default 99 with 2 digits
            // gives 0.99. Values at or above the limit are shown as "**".
            var limit = (double)errorLimit;
            for (var i = 0; i < digits; i++)
            {
                sb.Append("0");

                limit /= 10;
            }

            if (fehler < limit)
            {
                // The format string has DisplayDigits decimal places; for example, 0.456 with 2
                // digits is formatted with "0.00" and shows 0.46.
                return new DataCell(fehler.ToString(sb.ToString()), classification);
            }

            return new DataCell("**", classification);
        }
    }
}
