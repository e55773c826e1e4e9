/*
 * Holds one sensor's type, measuring channel and per-type calibration values, and resolves its
 * display metadata from a static Sensorclasses registry keyed by Sensortyp. The Kanalinfo
 * constructor takes the type from the channel's category and stores the channel number, but does
 * not run SetDefaults, so its values come only from the field initializers. The other two
 * constructors set the type, from an XML name or directly, and then run SetDefaults to reset the
 * fields for that type. Name, NameXmlStr and the Sensorclass property look the type up again on
 * every call.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Cryptography;
using SELDANOR.Drivers;

namespace BRADENO.BusinessObjects
  {
  public class Sensor 
    {
    public BusinessObjects.Sensortyp Sensortyp;
    public Kanalinfo Kanalinfo;
    public int Messkanal;
    public double ControlMeasurement1;
    public double ControlMeasurement2;
    public double ZeroMeasurementStart1;
    public double ZeroMeasurementStart2;
    public double ZeroMeasurementEnd1;
    public double ZeroMeasurementEnd2;
    public SensorUnitABH UnitABH;
    public SensorUnitL UnitL;
    public double ZeroValueCal;
    public double ZeroValue;
    public double TempGradient;
    public SensorCompassMode CompassMode;

    public double Offset { get; set; } = 0.0;

    public double EvaluationOffset { get; set; } = 0.0;

    public double Factor { get; set; } = 1.0;

    public double StartingValue { get; set; } = 0.0;

    /// <summary>
    /// Pre-filled limits: -0.0025, 0.0025 and 0.005 stay in place for every type except the one
    /// that SetDefaults resets to zero.
    /// </summary>
    public double RealValueE1V = -0.0025;
    public double RealValueE2V = 0.0025;

    public double RealValueE1N = -0.0025;
    public double RealValueE2N = 0.0025;

    public double RealValue = 0.005;

    /// <summary>
    /// Does not call SetDefaults, so Offset 0, Factor 1 and the nonzero RealValue initializers
    /// remain.
    /// </summary>
    public Sensor(Kanalinfo kanalinfo)
      {
      // Sensorclasses is static, so it is already built when any constructor runs; the category
      // number picks the Sensorclass whose Sensortyp is copied.
      this.Sensortyp = Sensorclasses.GetSensorclass(kanalinfo.Kategorie).Sensortyp;
      Kanalinfo = kanalinfo;
      Messkanal = kanalinfo.Messkanal;
      }

    /// <summary>
    /// Resolves the type through the string overload of GetSensorclass, then resets the values for
    /// that type.
    /// </summary>
    public Sensor(string nameXml)
      {
      this.Sensortyp = Sensorclasses.GetSensorclass(nameXml).Sensortyp;
      SetDefaults(this.Sensortyp);
      }

    public Sensor(BusinessObjects.Sensortyp sensortyp)
      {
      this.Sensortyp = sensortyp;
      SetDefaults(this.Sensortyp);
      }

    /// <summary>
    /// Assigns only the fields listed under each case, grouped by type; a type that is not named in
    /// the switch keeps every initializer value unchanged.
    /// </summary>
    private void SetDefaults(BusinessObjects.Sensortyp sensortyp)
      {
      switch (sensortyp)
        {
        case BusinessObjects.Sensortyp.T: // Regelanleger
        case BusinessObjects.Sensortyp.I: // Anlagenstrom
        case BusinessObjects.Sensortyp.K1: // Versorgungsspannung Kanal 1
        case BusinessObjects.Sensortyp.K2: // Versorgungsspannung Kanal 2
        case BusinessObjects.Sensortyp.K3: // Versorgungsspannung Kanal 3
        case BusinessObjects.Sensortyp.K4: // Versorgungsspannung Kanal 4
        case BusinessObjects.Sensortyp.K5: // Versorgungsspannung Kanal 5
        case BusinessObjects.Sensortyp.K6: // Versorgungsspannung Kanal 6
        case BusinessObjects.Sensortyp.K7: // Versorgungsspannung Kanal 7
        case BusinessObjects.Sensortyp.K8: // Versorgungsspannung Kanal 8
          Offset = 0.0;
          break;
        case BusinessObjects.Sensortyp.X: // Winkelsensor
        case BusinessObjects.Sensortyp.Y:
        case BusinessObjects.Sensortyp.T1: // Temp. A
        case BusinessObjects.Sensortyp.T2: // Temp. B 
        case BusinessObjects.Sensortyp.T3: // Temp. C
        case BusinessObjects.Sensortyp.T4: // Temp. D
          Offset = 0.0;
          Factor = 1.0;
          break;
        case BusinessObjects.Sensortyp.A:
        case BusinessObjects.Sensortyp.B:
        case BusinessObjects.Sensortyp.H:
        case BusinessObjects.Sensortyp.HII:
          Offset = 0.0;
          Factor = 1.0;
          EvaluationOffset = 0.0;
          // HII shares Offset, Factor and EvaluationOffset with this group but is excluded here,
          // so its UnitABH is not set.
          if (sensortyp == BusinessObjects.Sensortyp.A || sensortyp == BusinessObjects.Sensortyp.B || sensortyp == BusinessObjects.Sensortyp.H)
            {
            UnitABH = SensorUnitABH.u1_10mmPerM;
            // Only these two types also get their four zero-measurement values cleared.
            if (sensortyp == BusinessObjects.Sensortyp.A || sensortyp == BusinessObjects.Sensortyp.B)
              {
              this.ZeroMeasurementStart1 = 0.0;
              this.ZeroMeasurementStart2 = 0.0;
              this.ZeroMeasurementEnd1 = 0.0;
              this.ZeroMeasurementEnd2 = 0.0;
              }
            }
          break;
        case BusinessObjects.Sensortyp.S:
          Offset = 0.0;
          Factor = 1.0;
          ControlMeasurement1 = 0.0;
          ControlMeasurement2 = 0.0;
          break;
        // The only case that changes the RealValue fields, e.g. RealValueE1V goes from -0.0025 to
        // 0.0 while other types keep -0.0025.
        case BusinessObjects.Sensortyp.L:
          this.RealValueE1V = 0.0;
          this.RealValueE2V = 0.0;
          this.RealValueE1N = 0.0;
          this.RealValueE2N = 0.0;
          this.RealValue = 0.0;
          UnitL = SensorUnitL.um;
          break;
        case BusinessObjects.Sensortyp.D:
        case BusinessObjects.Sensortyp.V:
          // CompassMode and Offset apply only to D; V shares just the StartingValue reset.
          if (sensortyp == BusinessObjects.Sensortyp.D)
            {
            this.CompassMode = SensorCompassMode.Offset;
            this.Offset = 0.0;
            }
          this.StartingValue = 0.0;
          break;
        case BusinessObjects.Sensortyp.E: // OttMF 22
          ZeroValueCal = 0.0;
          ZeroValue = 0.0;
          TempGradient = 0.0;
          break;
        // Listed types get no defaults; their fields keep the initializer values.
        case BusinessObjects.Sensortyp.BII: // Neigungssensor
        case BusinessObjects.Sensortyp.KI: // Kennitedrucksensor
        case BusinessObjects.Sensortyp.KII: // Kennitedrucksensor
        case BusinessObjects.Sensortyp.EI: // Elektrikleitfähigkeit
        case BusinessObjects.Sensortyp.EII: // Elektrikleitfähigkeit
          break;
        }
      }

    /// <summary>
    /// One shared instance for all sensors and for the static lookups in Sensors.
    /// </summary>
    public static Sensorclasses Sensorclasses = new Sensorclasses();

    public string Name() {
      return Sensorclass.Name;
      }

    public string NameXmlStr() {
      return Sensorclass.NameXml;
      }

    /// <summary>
    /// Not cached: because Sensortyp is a public field, reassigning it changes what Name and
    /// NameXmlStr return.
    /// </summary>
    public BRADENO.BusinessObjects.Sensorclass Sensorclass { get {
      return Sensorclasses.GetSensorclass(this.Sensortyp);
      } }

    public enum SensorCompassMode { Offset, StartingValue };
    public enum SensorUnitABH { u1_10mmPerM, u1_100mmPerM };
    public enum SensorUnitL { um, u1_100mm, u1_10mm };
    }

  }
