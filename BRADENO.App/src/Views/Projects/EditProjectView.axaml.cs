using Avalonia.Controls;

namespace BRADENO.App.Views.Projects;

/// <summary>
/// The project edit page (EditProjectViewModel).
/// </summary>
public partial class EditProjectView : UserControl
{
    public EditProjectView()
    {
        InitializeComponent();
    }
}
