using Avalonia.Controls;

namespace BRADENO.App.Views.Companies;

/// <summary>
/// The company list page (CompanyListViewModel).
/// </summary>
public partial class CompanyListView : UserControl
{
    public CompanyListView()
    {
        InitializeComponent();
    }
}
