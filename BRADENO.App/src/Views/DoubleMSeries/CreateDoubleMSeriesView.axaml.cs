using Avalonia.Controls;

namespace BRADENO.App.Views.DoubleMSeries;

/// <summary>
/// The page that creates or edits a double series (CreateDoubleMSeriesViewModel).
/// </summary>
public partial class CreateDoubleMSeriesView : UserControl
{
    public CreateDoubleMSeriesView()
    {
        InitializeComponent();
    }
}
