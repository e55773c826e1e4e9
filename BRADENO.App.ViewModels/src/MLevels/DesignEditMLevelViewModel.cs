/*
 * Provides an edit page with fixed German sample text for Name and Description, written through to
 * a new MLevelViewModel; its own OrientationEditable always returns true.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace BRADENO.App.ViewModels.MLevels
{
    public class DesignEditMLevelViewModel : EditMLevelViewModel
    {
        public DesignEditMLevelViewModel()
            : base(new MLevelViewModel())
        {
            Name = "Name des Messpegels";
            Description = "Beschreibung des Messpegels";
        }

        public bool OrientationEditable => true;
    }
}
