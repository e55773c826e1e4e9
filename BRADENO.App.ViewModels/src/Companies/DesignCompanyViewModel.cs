/*
 * Design-time company view model built on the service-less constructor, filled with a sample name,
 * description and error state.
 */
using BRADENO.App.ViewModels.MLevels;

namespace BRADENO.App.ViewModels.Companies;

public class DesignCompanyViewModel : CompanyViewModel
{
    public DesignCompanyViewModel()
    {
        Name = "Firma 1";
        Description = "Beschreibung der Firma";
        ItemState = ItemStates.Ok;
        ErrorMessage = "Das ist eine Fehlermeldung";
        Error = true;
        IsSelected = true;
    }
}
