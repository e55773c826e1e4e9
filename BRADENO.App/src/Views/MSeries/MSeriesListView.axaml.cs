using Avalonia.Controls;

namespace BRADENO.App.Views.MSeries;

/// <summary>
/// The measurement series list page (MSeriesListViewModel).
/// </summary>
public partial class MSeriesListView : UserControl
{
    public MSeriesListView()
    {
        InitializeComponent();
    }
}
