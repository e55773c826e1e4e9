using System.Collections.Generic;

namespace BRADENO.BusinessObjects.Table
{
    /// <summary>
    /// One row of a value table: header cells or data cells, shown side by side.
    /// </summary>
    public class TableRow : List<Cell>
    {
        public void AddHeader(string displayString, string unit)
        {
            Add(new HeaderCell { DisplayString = displayString, Unit = unit });
        }

        public void AddData(string displayString)
        {
            Add(new DataCell(displayString));
        }
    }

    /// <summary>
    /// A cell of a TableRow: the text it shows.
    /// </summary>
    public abstract class Cell
    {
        public string DisplayString { get; set; }
    }

    public class HeaderCell : Cell
    {
        public string Unit { get; set; }
    }

    /// <summary>
    /// How far a value is off: None, Warning, Alert.
    /// </summary>
    public enum ValueClassifications { None, Warning, Alert }

    public class DataCell : Cell
    {
        public ValueClassifications ValueClassification { get; set; }

        public DataCell(string displayString) : this(displayString, ValueClassifications.None)
        {
        }

        public DataCell(string displayString, ValueClassifications valueClassification)
        {
            DisplayString = displayString;
            ValueClassification = valueClassification;
        }

        /// <summary>
        /// A depth or other number, shown with two decimals.
        /// </summary>
        public DataCell(double value) : this(value.ToString("0.00"))
        {
        }
    }
}
