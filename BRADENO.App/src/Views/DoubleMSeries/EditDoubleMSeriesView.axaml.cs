using Avalonia.Controls;

namespace BRADENO.App.Views.DoubleMSeries;

/// <summary>
/// The value table of a double series with its OPC UA export (EditDoubleMSeriesViewModel).
/// </summary>
public partial class EditDoubleMSeriesView : UserControl
{
    public EditDoubleMSeriesView()
    {
        InitializeComponent();
    }
}
