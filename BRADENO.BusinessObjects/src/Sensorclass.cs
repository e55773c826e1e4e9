/*
 * Describes one sensor type: its names, category number, how raw values are scaled and formatted
 * for display, its units, and five sign values. Both constructors share Initialize; the shorter
 * one leaves the five sign fields at 0. Raw values pass through ScaleMValue and then FormatMValue,
 * which FormatAndScaleMValue chains, while FormatMValueMaxPrecision formats an unscaled value with
 * invariant culture.
 */
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace BRADENO.BusinessObjects
  {
  public class Sensorclass
    {
    public Sensortyp Sensortyp;
    public string Name;
    public string NameXml;
    public string Description;
    public int Kategorie;
    public double DisplayOffset;
    public double DisplayFactor;
    public int DisplayDigits;
    public string DisplayUnit;
    public string ExportUnit;
    /// <summary>
    /// These five sign values are set only by the fifteen-argument constructor and stay 0
    /// otherwise.
    /// </summary>
    public int HorizUmschlag180GradVorzeichen;
    public int HorizUmschlag90GradlinksVorzeichen;
    public int HorizUmschlagAnschlussvertVorzeichen;
    public int VertUmschlag180GradSchrittwVorzeichen;
    public int VertUmschlag180GradVorzeichen;

    /// <summary>
    /// Leaves the five sign fields at their default of 0.
    /// </summary>
    public Sensorclass(Sensortyp Sensortyp, string Name, string NameXml, string Description, int Kategorie, double DisplayOffset, double DisplayFactor, int DisplayDigits, string DisplayUnit, string ExportUnit) {
      Initialize(Sensortyp, Name, NameXml, Description, Kategorie, DisplayOffset, DisplayFactor, DisplayDigits, DisplayUnit, ExportUnit);
      }

    private void Initialize(Sensortyp Sensortyp, string Name, string NameXml, string Description, int Kategorie, double DisplayOffset, double DisplayFactor, int DisplayDigits, string DisplayUnit, string ExportUnit) {
      this.Sensortyp = Sensortyp;
      this.Name = Name;
      this.NameXml = NameXml;
      this.Description = Description;
      this.Kategorie = Kategorie;
      this.DisplayOffset = DisplayOffset;
      this.DisplayFactor = DisplayFactor;
      this.DisplayDigits = DisplayDigits;
      this.DisplayUnit = DisplayUnit;
      this.ExportUnit = ExportUnit;
      }

    public Sensorclass(Sensortyp Sensortyp, string Name, string NameXml, string Description, int Kategorie, double DisplayOffset, double DisplayFactor, int DisplayDigits, string DisplayUnit, string ExportUnit, int HorizUmschlag180GradVorzeichen, int HorizUmschlag90GradlinksVorzeichen, int HorizUmschlagAnschlussvertVorzeichen, int VertUmschlag180GradSchrittwVorzeichen, int VertUmschlag180GradVorzeichen) {
      Initialize(Sensortyp, Name, NameXml, Description, Kategorie, DisplayOffset, DisplayFactor, DisplayDigits, DisplayUnit, ExportUnit);
      this.HorizUmschlag180GradVorzeichen = HorizUmschlag180GradVorzeichen;
      this.HorizUmschlag90GradlinksVorzeichen = HorizUmschlag90GradlinksVorzeichen;
      this.HorizUmschlagAnschlussvertVorzeichen = HorizUmschlagAnschlussvertVorzeichen;
      this.VertUmschlag180GradSchrittwVorzeichen = VertUmschlag180GradSchrittwVorzeichen;
      this.VertUmschlag180GradVorzeichen = VertUmschlag180GradVorzeichen;
      }

    /// <summary>
    /// Die aus der Binär-Datei an die Anwendung übergebenen Messwerte entsprechen keinen Werten, 
    /// die als physikalische Größen aus einem Messvorgang gewonnen wurden. Die Messwerte werden von 
    /// der BRADENO in den normalerweise richtigen Bereich der physikalischen Größen skaliert. Die Anwendung
    /// kann diesen Wert auf das angegeben Maßsystem anpassen (beispielsweise Rechts- nach Linkslage) 
    /// und die DisplayUnits ändern.
    /// </summary>

    public double ScaleMValue(double mValue) {
      // The offset is added before the factor multiplies, e.g. offset 2, factor 0.5 and raw value
      // 10 give (10 + 2) * 0.5 = 6.
      return (mValue + this.DisplayOffset) * this.DisplayFactor;
      }

    /// <summary>
    /// Builds a custom numeric format of "0." followed by DisplayDigits zeros, e.g. DisplayDigits 3
    /// gives "0.000", and 1.23456 becomes "1.235", rounded to fixed decimals. No culture is passed,
    /// so the current culture chooses the decimal separator; a DisplayDigits of zero or less
    /// appends no zeros.
    /// </summary>
    public string FormatMValue(double val) {
      // 20 is only the starting capacity; the builder grows when more digits are needed.
      StringBuilder formatString = new StringBuilder("0.", 20);
      for (int i = 0; i < this.DisplayDigits; i++) // Darstellungsstellen
        formatString.Append("" + "0");
      return val.ToString(formatString.ToString());
      }

    public string FormatAndScaleMValue(double mValue) {
      double val = this.ScaleMValue(mValue);
      return this.FormatMValue(val);
      }

    public string FormatMValueMaxPrecision(double mValue) {
      // Not scaled; shows up to eight decimals without trailing zeros and always uses a period,
      // e.g. 0.0025 gives "0.0025" and 1.0 gives "1".
      return mValue.ToString("0.########", System.Globalization.CultureInfo.InvariantCulture);
      }

    }
  }
