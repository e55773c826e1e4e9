/*
 * Design-time edit view model with a sample name and description and a service-less company view
 * model.
 */
namespace BRADENO.App.ViewModels.Companies;

public class DesignEditCompanyViewModel : EditCompanyViewModel
{
    public DesignEditCompanyViewModel()
    {

        Name = "Firma 1";
        Description = "Beschreibung der Firma";
        CompanyViewModel = new CompanyViewModel();
    }
}
