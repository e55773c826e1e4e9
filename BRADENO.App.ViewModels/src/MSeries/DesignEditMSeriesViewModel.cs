/*
 * An edit series view model over a new, empty series view model, with step length mode preset to
 * 2.
 */
namespace BRADENO.App.ViewModels.MSeries
{
    public class DesignEditMSeriesViewModel : EditMSeriesViewModel
    {
        public DesignEditMSeriesViewModel()
            : base(new MSeriesViewModel())
        {
            StepLengthMode = 2;
            }
    }
}
