using Avalonia.Controls;

namespace BRADENO.App.Views.Measurement;

/// <summary>
/// The measurement page (MeasurementViewModel): live sensor values, the value table and the
/// stepping, T4 and motor controls.
/// </summary>
public partial class MeasurementView : UserControl
{
    public MeasurementView()
    {
        InitializeComponent();
    }
}
