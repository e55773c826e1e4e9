/*
 * Fills a project view model with fixed sample values: a name, a description, an Ok item state, a
 * raised error with its message, and a selected flag.
 */
using BRADENO.BusinessObjects;

namespace BRADENO.App.ViewModels.Projects;

public class DesignEditProjectViewModel : ProjectViewModel {
  public DesignEditProjectViewModel() {
    Name = "Projekt 1";
    Description = "Beschreibung des Projekts";
    ItemState = MLevels.ItemStates.Ok;
    ErrorMessage = "Das ist eine Fehlermeldung";
    Error = true;
    IsSelected = true;
  }
}
