/*
 * Walks a SyncObjectCollection<T> by position, reading each element through its indexer and
 * exposing it as Current, so it can back foreach-style iteration.
 */
using System;
using System.Collections.Generic;
using DALTEDOR.Sync.Abstract;

namespace DALTEDOR.Sync.Concrete;

public class SyncObjectEnumerator<T> : IEnumerator<T> where T : ISyncable
{
    protected SyncObjectCollection<T> _Collection;

    /// <summary>
    /// Position of the current element; -1 means before the first one.
    /// </summary>
    protected int _Index;

    protected T _Current;

    public SyncObjectEnumerator()
            {
    
            }

    public SyncObjectEnumerator(SyncObjectCollection<T> collection)
    {
        _Collection = collection;
        _Index = -1;
        _Current = default;
    }

    public virtual T Current
    {
        get => _Current;
    }

    object System.Collections.IEnumerator.Current
    {
        get => _Current;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _Collection = null;
            _Current = default;
            _Index = -1;
        }
    }

    public virtual bool MoveNext()
    {
        // Pre-increment moves from -1 to 0 on the first call; with a Count of 2, the third and
        // later calls return false.
        if (++_Index >= _Collection.Count)
        {
            return false;
        }

        _Current = _Collection[_Index];

        return true;
    }

    /// <summary>
    /// Returns to the before-first state, so the next MoveNext reads index 0 again.
    /// </summary>
    public virtual void Reset()
    {
        _Current = default;
        _Index = -1;
    }
}
