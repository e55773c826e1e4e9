/*
 * Base view model that wraps a business object of type T. It raises change notifications for
 * selection, edit, sync and error flags, and forwards GlobalId, Name and Description to that
 * object. Setting Name or Description marks the object as edited. Replacing BusinessObject
 * notifies every public property name of T and then clears Edited.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BRADENO.BusinessObjects.Abstract;

namespace BRADENO.App.ViewModels;

public class ViewModelBase<T> : ObservableRecipient
    where T : class, ILannelioObject, new()
{
    /// <summary>
    /// The new() constraint lets the object start as a fresh T, so forwarding getters do not hit
    /// null before a real object is assigned.
    /// </summary>
    private T _businessObject = new();

    private bool _error;
    private string _errorMessage;
    private bool _isSelected;

    public MLevels.ItemStates ItemState { get; set; }
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value) return;
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    private bool _edited;
    public bool Edited
    {
        get => _edited;
        set
        {
            if (_edited == value) return;
            _edited = value;
            OnPropertyChanged(nameof(Edited));
        }
    }

    private bool _syncNeeded;
    public bool SyncNeeded
    {
        get => _syncNeeded;
        set
        {
            if (_syncNeeded == value) return;
            
            _syncNeeded = value;
            OnPropertyChanged(nameof(SyncNeeded));
        }
    }

    public T BusinessObject
    {
        get => _businessObject;
        set
        {
            // There is no equality check, so reassigning the same object still raises all
            // notifications. Assigning null makes the forwarding getters throw.
            _businessObject = value;
            OnPropertyChanged();
            // Edited is cleared last, so loading a new object does not count as a user edit.
            Edited = false;
        }
    }

    public virtual void OnPropertyChanged()
    {
        OnPropertyChanged(nameof(BusinessObject));

        // Notifications use T's property names, so they only reach bindings whose view model
        // property has the same name, such as Name or Description.
        var propertyInfos = typeof(T).GetProperties();
        foreach (var propertyInfo in propertyInfos)
            OnPropertyChanged(propertyInfo.Name);
    }


    public Guid GlobalId
    {
        get => BusinessObject.GlobalId;
        // Setting GlobalId neither notifies nor marks Edited.
        set => BusinessObject.GlobalId = value;
    }

    public string Name
    {
        get => BusinessObject.Name;
        set
        {
            if (BusinessObject.Name == value) return;
            BusinessObject.Name = value;
            Edited = true;
            OnPropertyChanged(nameof(Name));
        }
    }

    public string Description
    {
        get => BusinessObject.Description;
        set
        {
            if (BusinessObject.Description == value) return;
            BusinessObject.Description = value;
            Edited = true;
            OnPropertyChanged(nameof(Description));
        }
    }

    public bool Error
    {
        get => _error;
        set
        {
            if (_error == value) return;
            _error = value;
            OnPropertyChanged(nameof(Error));
        }
    }

    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            if (_errorMessage == value) return;
            _errorMessage = value;
            OnPropertyChanged(nameof(ErrorMessage));
        }
    }
}
