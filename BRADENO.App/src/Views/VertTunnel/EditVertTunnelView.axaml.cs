using Avalonia.Controls;

namespace BRADENO.App.Views.VertTunnel;

/// <summary>
/// The vertical tunnel edit page (EditVertTunnelViewModel): name, diameter, OPC UA endpoint and
/// its two measuring points.
/// </summary>
public partial class EditVertTunnelView : UserControl
{
    public EditVertTunnelView()
    {
        InitializeComponent();
    }
}
