using Avalonia.Controls;

namespace BRADENO.App.Views.MLevels;

/// <summary>
/// The measuring point edit page (EditMLevelViewModel).
/// </summary>
public partial class EditMLevelView : UserControl
{
    public EditMLevelView()
    {
        InitializeComponent();
    }
}
