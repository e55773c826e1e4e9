/*
 * Provides an MLevelViewModel preset with fixed sample name and description, Ok item state, a set
 * error flag with message, and selection.
 */
namespace BRADENO.App.ViewModels.MLevels
{
    public class DesignMLevelViewModel : MLevelViewModel
    {
        public DesignMLevelViewModel()
        {
            Name = "MLevel 1";
            Description = "Beschreibung des MLevels";
            ItemState = ItemStates.Ok;
            ErrorMessage = "Das ist eine Fehlermeldung";
            Error = true;
            IsSelected = true;
        }
    }
}
