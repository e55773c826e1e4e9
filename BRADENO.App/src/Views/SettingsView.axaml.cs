using Avalonia.Controls;

namespace BRADENO.App.Views;

/// <summary>
/// The settings page (SettingsViewModel).
/// </summary>
public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
