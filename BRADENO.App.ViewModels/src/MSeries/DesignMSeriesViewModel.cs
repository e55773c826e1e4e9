/*
 * A series view model filled with a fixed name, description, Ok state and active error message,
 * already marked as selected.
 */
using BRADENO.App.ViewModels.MLevels;

namespace BRADENO.App.ViewModels.MSeries
{
    public class DesignMSeriesViewModel : MSeriesViewModel
    {
        public DesignMSeriesViewModel()
        {
            Name = "001";
            Description = "Beschreibung";
            ItemState = ItemStates.Ok;
            ErrorMessage = "Das ist eine Fehlermeldung";
            Error = true;
            IsSelected = true;
        }
    }
}
