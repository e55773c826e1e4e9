using Avalonia.Controls;

namespace BRADENO.App.Views.DoubleMSeries;

/// <summary>
/// The double series list page of a vertical tunnel (DoubleMSeriesListViewModel).
/// </summary>
public partial class DoubleMSeriesListView : UserControl
{
    public DoubleMSeriesListView()
    {
        InitializeComponent();
    }
}
