/*
 * Supplies a settings page with a fixed label, a two-entry list of Sondenvarianten text options,
 * and a selected-option property that the page can read and set.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NLog;

namespace BRADENO.App.ViewModels;

public class DesignSettingsViewModel : PageViewModelBase
{
    /// <summary>
    /// Backing field for SelectedSondenVariante. It stays null until something assigns a value,
    /// because the constructor sets nothing.
    /// </summary>
    private TextOption _selectedSondenVariante;

    /*************************** construction ******************************************/

    public DesignSettingsViewModel()
    {

    }

    /******************************* properties ******************************************/

    public string LabelSondenVarianten => 
        "Sondenvarianten";

    public TextOption SelectedSondenVariante
    {
        get => _selectedSondenVariante;
        set => SetProperty(ref _selectedSondenVariante, value);
    }

    /// <summary>
    /// Builds a new collection with both options on every read, so each caller gets its own
    /// instance. Text and Value match, and Index runs 0 and 1 in list order.
    /// </summary>
    public ObservableCollection<TextOption> SondenVarianten => new ObservableCollection<TextOption>()
    {
        new TextOption()
        {
            Text = "AB",
            Value = "AB",
            Index = 0
        },
        new TextOption()
        {
            Text = "ABV",
            Value = "ABV",
            Index = 1
        }
    };
}
