namespace BRADENO.App.ViewModels.MLevels;

/// <summary>
/// Load state of an item view model: Ok once its business object was read, LoadFailed when the
/// data service found none.
/// </summary>
public enum ItemStates { Ok, LoadFailed }
