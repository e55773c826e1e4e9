using Avalonia.Controls;

namespace BRADENO.App.Views.VertTunnel;

/// <summary>
/// The vertical tunnel list page (VertTunnelListViewModel).
/// </summary>
public partial class VertTunnelListView : UserControl
{
    public VertTunnelListView()
    {
        InitializeComponent();
    }
}
