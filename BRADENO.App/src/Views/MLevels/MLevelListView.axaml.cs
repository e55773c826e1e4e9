using Avalonia.Controls;

namespace BRADENO.App.Views.MLevels;

/// <summary>
/// The measuring point list page (MLevelListViewModel).
/// </summary>
public partial class MLevelListView : UserControl
{
    public MLevelListView()
    {
        InitializeComponent();
    }
}
