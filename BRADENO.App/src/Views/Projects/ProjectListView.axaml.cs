using Avalonia.Controls;

namespace BRADENO.App.Views.Projects;

/// <summary>
/// The project list page (ProjectListViewModel).
/// </summary>
public partial class ProjectListView : UserControl
{
    public ProjectListView()
    {
        InitializeComponent();
    }
}
