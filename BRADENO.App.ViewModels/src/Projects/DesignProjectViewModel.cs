/*
 * Fills a project view model with fixed sample values, the same as its sibling, with the item
 * state taken through the MLevels namespace import.
 */
using BRADENO.App.ViewModels.MLevels;

namespace BRADENO.App.ViewModels.Projects;

public class DesignProjectViewModel : ProjectViewModel {
    public DesignProjectViewModel() {
        Name = "Projekt 1";
        Description = "Beschreibung des Projekts";
        ItemState = ItemStates.Ok;
        ErrorMessage = "Das ist eine Fehlermeldung";
        Error = true;
        IsSelected = true;
    }
}
