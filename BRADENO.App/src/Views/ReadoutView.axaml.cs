using Avalonia.Controls;

namespace BRADENO.App.Views;

/// <summary>
/// The readout page (ReadoutViewModel): the measuring unit's series to import.
/// </summary>
public partial class ReadoutView : UserControl
{
    public ReadoutView()
    {
        InitializeComponent();
    }
}
