using System.Collections.ObjectModel;
using System.ComponentModel;
using BRADENO.BusinessObjects.Abstract;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using Ninject;
using NLog;
using Avalonia.Reactive;

namespace BRADENO.App.ViewModels;

/// <summary>
/// SmartObservableCollection enables displaying data from DataManager in storeable ObservableCollections
/// </summary>
public abstract partial class SmartObservableCollection<T, TDataMessage> : ObservableCollection<T>
    where T : class, INotifyPropertyChanged, ILannelioObject, IComparable, ISelectable, IDisposable
{
    protected readonly Logger Logger = LogManager.GetLogger("SOC-" + typeof(T).Name);
    private readonly object _sortLock = new();
    private readonly object _typingLock = new();
    protected IDispatcher Dispatcher;
    protected bool SaveRequested;
    private T _selectedItem;
    private bool _sortRequested;
    private DateTime _timeStampLastTyping;
    protected T SelectedItemSave;
    protected SmartObservableCollection()
    {
        // Register is virtual and runs before the derived constructor body, so overrides must not
        // rely on fields set by the derived constructor.
        Register();
    }
    
    /// <summary>
    /// Registers commands or messages during initialization of the collection
    /// </summary>
    protected abstract void Register();
    /// <summary>
    /// Unregisters commands and messages during collection disposing
    /// </summary>
    protected abstract void Unregister();
    /// <summary>
    /// Initializes global collection
    /// </summary>
    public virtual bool Initialize() => throw new NotImplementedException();
    /// <summary>
    /// Initializes collection with settings on company level
    /// </summary>
    public virtual bool Initialize(Guid companyGlobalId, string companyName) => throw new NotImplementedException();
    /// <summary>
    /// Initializes collection with settings on basis of company and project level
    /// </summary>
    public virtual bool Initialize(Guid companyGlobalId, Guid projectGlobalId, string projectName) => throw new NotImplementedException();
    /// <summary>
    /// Initializes collection with settings on basis of company, project and m-level level
    /// </summary>
    public virtual bool Initialize(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId, string mLevelName) => throw new NotImplementedException();

    public Guid CompanyGlobalId { get; set; }
    public string CompanyName { get; set; }
    public Guid ProjectGlobalId { get; set; }
    public string ProjectName { get; set; }
    public Guid MLevelGlobalId { get; set; }
    public string MLevelName { get; set; }

    /// <summary>
    /// Builds a new item view model from the item the DataManager holds under this id
    /// </summary>
    protected abstract T GetItemFromDataManager(Guid globalId);

    public T SelectedItem
    {
        get => _selectedItem;
        set
        {
            // The old item is deselected and the event is raised only when the reference changes.
            if (_selectedItem != value)
            {
                if (_selectedItem is not null) _selectedItem.IsSelected = false;

                _selectedItem = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SelectedItem"));
            }

            // This runs even when the value is unchanged, so assigning the same item again makes
            // sure its IsSelected flag is set.
            if (_selectedItem is not null) _selectedItem.IsSelected = true;
        }
    }

    /// <summary>
    /// Selects item by former item specified in item parameter
    /// </summary>
    private void SelectItemInternal(T item)
    {
        if (item is not null) SelectedItem = item;
    }
    /// <summary>
    /// Dispatcher switch, needed for synchronous (aka 'true') collection updates 
    /// </summary>
    protected virtual void SelectItem(T item)
    {
        //It is important to perform collection updates on the same thread as creation of the collection. So we need to check first if we are on this thread.
        if (Dispatcher.CheckAccess()) 
            SelectItemInternal(item);
        else
        {
            Dispatcher.Post(() => SelectItemInternal(item));
            // Post only queues the delegate, so this fixed 10 ms wait does not make sure it has
            // run. Callers may find the selection unchanged when this returns.
            Task.Delay(10).Wait(); //Wait until dispatcher has finished
        }
    }

    /// <summary>
    /// Selects first item of collection
    /// </summary>
    private void SelectFirstItemInternal()
    {
        // On an empty collection the selection is cleared to null instead of leaving a stale item
        // selected.
        if (Count > 0)
            SelectItem(this.First());
        else
            SelectedItem = default(T);
    }
    /// <summary>
    /// Dispatcher switch, needed for synchronous (aka 'true') collection updates 
    /// </summary>
    protected void SelectFirstItem()
    {
        //It is important to perform collection updates on the same thread as creation of the collection. So we need to check first if we are on this thread.
        if (Dispatcher.CheckAccess()) 
            SelectFirstItemInternal();
        else
        {
            Dispatcher.Post(SelectFirstItemInternal);
            Task.Delay(10).Wait(); //Wait until dispatcher has finished
        }
    }

    /// <summary>
    /// Communication between DataManager and SmartObservableCollection
    /// </summary>
    protected virtual void ReceiveDataManagerMessage(object recipient, TDataMessage m)
    {
        // TDataMessage has no constraint, so the cast is checked at runtime, and any other message
        // type stops with an exception.
        var message = m as DataMessage;
        if (message == null)
        {
            Logger.Error("Message seems to be no DataMessage");
            throw new InvalidCastException("Message seems to be no DataMessage");
        }

        //Reset is handled globally 
        if (message.Message == DataManagerMessages.Reset)
        {
            // Reset disposes and removes every item and does not change SaveRequested.
            ResetCollection();
            return;
        }

        switch (message.Message)
        {
            //Add new item to collection
            case DataManagerMessages.New:
                T newItem;
                // The item is found only through the listed message types. Any other DataMessage
                // subtype leaves newItem null, and the message is ignored.
                switch (message)
                {
                    case MSeriesMessage mSeriesMessage:
                        newItem = GetItemFromDataManager(mSeriesMessage.ItemId);
                        break;
                    case MLevelMessage mlevelMessage:
                        newItem = GetItemFromDataManager(mlevelMessage.ItemId);
                        break;
                    case ProjectMessage projectMessage:
                        newItem = GetItemFromDataManager(projectMessage.ItemId);
                        break;
                    case CompanyMessage companyMessage:
                        newItem = GetItemFromDataManager(companyMessage.ItemId);
                        break;
                    case VertTunnelMessage vertTunnelMessage:
                        newItem = GetItemFromDataManager(vertTunnelMessage.ItemId);
                        break;
                    default:
                        newItem = null;
                        break;
                }

                if (newItem is not null)
                {
                    InsertItem(newItem);
                    SelectItem(newItem);
                    SaveRequested = true;
                }

                break;

            //Delete item from collection
            case DataManagerMessages.Deleted:
                // IndexOf is taken before removal so the item that moves into that slot can be
                // selected. If the last item was removed, the first item is selected instead, or
                // none when the collection is empty. If the item is not found, IndexOf gives -1
                // and nothing happens.
                var delItem = GetItemFromCollection(message.ItemId);
                var index = IndexOf(delItem);
                if (delItem is not null)
                {
                    RemoveItem(delItem);
                    if (Count > index)
                        SelectItem(this[index]);
                    else
                        SelectFirstItem();
                    SaveRequested = true;
                }

                break;

            //Update (Change) item in collection
            case DataManagerMessages.Changed:
                T changedItem;
                switch (message)
                {
                    case MSeriesMessage mSeriesMessage:
                        changedItem = GetItemFromDataManager(mSeriesMessage.ItemId);
                        break;
                    case MLevelMessage mlevelMessage:
                        changedItem = GetItemFromDataManager(mlevelMessage.ItemId);
                        break;
                    case ProjectMessage projectMessage:
                        changedItem = GetItemFromDataManager(projectMessage.ItemId);
                        break;
                    case CompanyMessage companyMessage:
                        changedItem = GetItemFromDataManager(companyMessage.ItemId);
                        break;
                    case VertTunnelMessage vertTunnelMessage:
                        changedItem = GetItemFromDataManager(vertTunnelMessage.ItemId);
                        break;
                    default:
                        changedItem = null;
                        break;
                }

                if (changedItem is not null)
                {
                    // The item is removed by its old id and inserted again in sorted position, so
                    // a changed sort key gets a new place in the list.
                    UpdateItem(changedItem, message.ItemId);
                    SelectItem(changedItem);
                    SaveRequested = true;
                }

                break;
        }
    }
    /// <summary>
    /// Save this collection asynchronously
    /// </summary>
    public virtual async Task SaveAsync()
    {
        SaveRequested = false;
    }
    /// <summary>
    /// Updates existing items' content from DataManager
    /// </summary>
    protected virtual void UpdateItem(T item, Guid oldItemId)
    {
        // RemoveItem also disposes the old instance. If the DataManager returned that same
        // instance, it is disposed and then inserted again.
        var oldItem = GetItemFromCollection(oldItemId);
        if (oldItem is not null)
            RemoveItem(oldItem);

        // This check stops a second entry when an item with the new GlobalId is already present.
        if (GetItemFromCollection(item.GlobalId) is null)
            InsertItem(item);
    }

    /// <summary>
    /// Get item from this collection
    /// </summary>
    public virtual T GetItemFromCollection(Guid globalId)
    {
        return this.FirstOrDefault(item => item.GlobalId.CompareTo(globalId) == 0);
    }
    /// <summary>
    /// Resets entire collection
    /// </summary>
    protected virtual void ResetCollection()
    {
        // Items are disposed before Clear. PropertyChanged handlers are not detached here.
        foreach (var item in Items)
            item.Dispose();
        Clear();
    }

    /// <summary>
    /// Adds new item
    /// </summary>
    protected virtual void AddItem(T newItem)
    {
        // Duplicates are detected by GlobalId, not by reference. A second item with the same id is
        // ignored without any message.
        if (this.All(x => x.GlobalId.CompareTo(newItem.GlobalId) != 0))
        {
            if (Dispatcher.CheckAccess()) 
                AddItemInternal(newItem);
            else
            {
                Dispatcher.Post(() => AddItemInternal(newItem));
                Task.Delay(10).Wait();//Wait until dispatcher has finished
            }
        }
    }

    private void AddItemInternal(T newItem)
    {
        Add(newItem);
        newItem.PropertyChanged += ItemPropertyChanged;
    }

    /// <summary>
    /// Removes item
    /// </summary>
    protected virtual void RemoveItem(T item)
    {
        if (Dispatcher.CheckAccess()) //It is important to perform collection updates on the same thread as creation of the collection. So we need to check first if we are on this thread.
            RemoveItemInternal(item);
        else
        {
            using var done = new ManualResetEventSlim();
            Dispatcher.Post(() => { try { RemoveItemInternal(item); } finally { done.Set(); } });
            done.Wait(); //Wait until dispatcher has finished
        }
    }

    private void RemoveItemInternal(T item)
    {
        // The handler is detached before Remove and Dispose so a disposed item can no longer start
        // sorting.
        item.PropertyChanged -= ItemPropertyChanged;
        Remove(item);
        item.Dispose();
    }
    /// <summary>
    /// Inserts hardly new item into collection. This mechanism is needed for automatic sorting of the collection.
    /// </summary>
    private void InsertItemInternal(T newItem)
    {
        // A null item is ignored, but the outside caller still passes it on to SelectItem.
        if (newItem is not null)
        {
            var isItemInserted = false;
            //Find right position to insert new item into list
            for (var i = Count - 1; i >= 0; i--)
                if (this[i].CompareTo(newItem) <= 0)
                {
                    newItem.PropertyChanged += ItemPropertyChanged;
                    InsertItem(i + 1, newItem);
                    isItemInserted = true;
                    break;
                }

            //insert first item if above isItemInserted is false
            if (!isItemInserted)
            {
                newItem.PropertyChanged += ItemPropertyChanged;
                InsertItem(0, newItem);
            }
        }
    }

    /// <summary>
    /// Dispatcher switch, needed for synchronous (aka 'true') collection updates 
    /// </summary>
    protected virtual void InsertItem(T newItem)
    {
        if (Dispatcher.CheckAccess())
            InsertItemInternal(newItem);
        else
        {
            Dispatcher.Post(() => InsertItemInternal(newItem));
            Task.Delay(10).Wait();
        }
    }
    /// <summary>
    /// Sorts whole collection
    /// </summary>
    protected void Sort()
    {
        if (Dispatcher.CheckAccess()) 
            SortInternal();
        else
        {
            Dispatcher.Post(SortInternal);
            Task.Delay(10).Wait(); //Wait until dispatcher has finished
        }
    }
    /// <summary>
    /// Sorts whole collection algorithmical (bubble sort)
    /// </summary>
    private void SortInternal()
    {
        // This is a bubble sort built on MoveItem, so each swap raises a Move notification instead
        // of a Reset, and the view keeps its items. It takes O(n²) comparisons.
        for (int j = Count - 1; j >= 0; j--)
        {
            for (int i = 1; i <= j; i++)
            {
                T o1 = this[i - 1];
                T o2 = this[i];

                if (o1.CompareTo(o2) > 0)
                    MoveItem(IndexOf(o1), i);
            }
        }
    }
    /// <summary>
    /// Occurs on property changed event of items. Needed for automatic sorting.
    /// </summary>
    protected virtual void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {

    }

    /// <summary>
    /// Shows if collection is about sorting. Needed for automatic collection sorting by properties
    /// </summary>
    public bool SortRequested
    {
        // This is locked because typing and sorting flags may be set from threads other than the
        // dispatcher.
        get
        {
            lock (_sortLock)
            {
                return _sortRequested;
            }
        }
        set
        {
            lock (_sortLock)
            {
                _sortRequested = value;
            }
        }
    }
    /// <summary>
    /// Saves time stamp of last typing
    /// </summary>
    public DateTime TimeStampLastTyping
    {
        get
        {
            lock (_typingLock)
            {
                return _timeStampLastTyping;
            }
        }
        set
        {
            lock (_typingLock)
            {
                _timeStampLastTyping = value;
            }
        }
    }
    /// <summary>
    /// Sorts the content of the collection, afterwards selects the saved item again.
    /// </summary>
    protected void SortIt()
    {
        // Sorting can disturb the selection, so SelectedItemSave must be captured before SortIt is
        // called.
        Sort();
        SelectItem(SelectedItemSave);
        SortRequested = false;
    }

    #region NotifyResettingCollection
    /// <summary>
    /// Event, raised when the collection is being reset
    /// </summary>
    public event EventHandler CollectionResetting;

    /// <summary>
    /// Event, raised after the collection was reset
    /// </summary>
    public event EventHandler CollectionResetted;

    /// <summary>
    /// Raises the CollectionResetting event
    /// </summary>
    public void RaiseCollectionResetting()
    {
        CollectionResetting?.Invoke(this, EventArgs.Empty);
    }


    public void RaiseCollectionResetted()
    {
        CollectionResetted?.Invoke(this, EventArgs.Empty);
    }
    #endregion
}
