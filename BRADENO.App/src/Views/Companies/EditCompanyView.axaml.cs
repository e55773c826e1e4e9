using Avalonia.Controls;

namespace BRADENO.App.Views.Companies;

/// <summary>
/// The company edit page (EditCompanyViewModel).
/// </summary>
public partial class EditCompanyView : UserControl
{
    public EditCompanyView()
    {
        InitializeComponent();
    }
}
