namespace BRADENO.App.ViewModels;

/// <summary>
/// An item of a SmartObservableCollection that the collection marks as selected.
/// </summary>
public interface ISelectable
{
    bool IsSelected { get; set; }
}
