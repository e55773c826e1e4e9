using DALTEDOR.Sync.Abstract;

namespace DALTEDOR.Sync.Concrete
{
    /// <summary>
    /// List-backed set of syncable items. Every sync entry point first runs the periodic purge of
    /// items whose deletion has passed the retention period.
    /// </summary>
    public class SyncObjectCollection<T> : ISyncObjectCollection<T> where T : ISyncable
    {
        protected readonly List<T> InnerArray;
        protected bool _IsReadOnly;

        private DateTime _removeFinallyNextTime;
        /// <summary>
        /// The first purge is delayed so that deletions made by a remote partner can still
        /// replicate before the items are removed here.
        /// </summary>
        private readonly TimeSpan _removeFinallyStartInterval = new(0, 5, 0); // 5 Minuten später starten die Standorte zu löschen, gelöschte Standorte von Remotepartner mit anderem Replica KnonwledgeUpdate müssen noch replicieren.
        private readonly TimeSpan _removeFinallyRepetition = new(1, 0, 0, 0); // danach täglich einmal prüfen, um die Aufrufe hier möglichst klein zu halten

        public SyncObjectCollection()
        {
            InnerArray = new List<T>();
            _removeFinallyNextTime = DateTime.UtcNow.Add(_removeFinallyStartInterval);  
        }

        /// <summary>
        /// Copies the sequence into its own list, so later changes to the source do not show up
        /// here.
        /// </summary>
        public SyncObjectCollection(IEnumerable<T> data)
        {
            InnerArray = data.ToList();
            _removeFinallyNextTime = DateTime.UtcNow.Add(_removeFinallyStartInterval);
        }

        public virtual T this[int index]
        {
            get => InnerArray[index];
            set => InnerArray[index] = value;
        }

        public virtual int Count => InnerArray.Count;

        public virtual bool IsReadOnly => _IsReadOnly;

        public virtual void Add(T item)
        {
            InnerArray.Add(item);
        }

        public virtual async Task AddAsync(T item)
        {
           InnerArray.Add(item);
        }

        public virtual bool Remove(T item)
        {
            return InnerArray.Remove(item);
        }

        /// <summary>
        /// Replaces an item by removing it and appending the new one, so positions are not kept and
        /// the new item ends up last.
        /// </summary>
        public virtual void Update(T itemToBeUpdated, T newItem)
        {
            InnerArray.Remove(itemToBeUpdated);
            InnerArray.Add(newItem);
        }

        public virtual async Task UpdateAsync(T itemToBeUpdated, T newItem)
        {
            InnerArray.Remove(itemToBeUpdated);
            InnerArray.Add(newItem);
        }

        public virtual bool Contains(T item)
        {
            return InnerArray.Contains(item);
        }

        public virtual void CopyTo(T[] itemArray, int index)
        {
            throw new Exception("This Method is not valid for this implementation.");
        }

        public virtual void Clear()
        {
            InnerArray.Clear();
        }

        public virtual IEnumerator<T> GetEnumerator()
        {
            return new SyncObjectEnumerator<T>(this);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new SyncObjectEnumerator<T>(this);
        }

        /// <summary>
        /// The ToList snapshot is required because removing items while enumerating the live list
        /// would invalidate the enumerator.
        /// </summary>
        public void RemoveFinally()
        {
            foreach (var item in this.Where(item => item.Deleted).Where(item => item.ShouldFinallyBeDeleted()).ToList())
            {
                this.Remove(item);
            }
        }

        /// <summary>
        /// Purges at most once per interval: the first run comes 5 minutes after construction, then
        /// at most once a day, and only when some sync call triggers it.
        /// </summary>
        public void AutoRemoveFinally()
        {
            if (DateTime.UtcNow > _removeFinallyNextTime)
            {
                RemoveFinally();

                // next time one day later
                _removeFinallyNextTime = DateTime.UtcNow.Add(_removeFinallyRepetition);
            }
        }

        /// <summary>
        /// Returns items with a change the partner has not seen, judged by the item's last update
        /// replica and ticks. Items already past retention are left out, so the partner will not
        /// bring them back.
        /// </summary>
        public ISyncObjectCollection<T> ExtractNewerItems(SyncKnowledge partnerKnowledge)
        {
            AutoRemoveFinally();

            ISyncObjectCollection<T> neweritems = new SyncObjectCollection<T>();

            foreach (var item in this.Where(item => partnerKnowledge.IsNewer(item.UpdateReplica, item.UpdateTicks)))
            {
                if (!item.ShouldFinallyBeDeleted())
                {
                    neweritems.Add(item);
                }
            }

            return neweritems;
        }

        public async Task<ISyncObjectCollection<T>> ExtractNewerItemsAsync(SyncKnowledge partnerKnowledge)
        {
            AutoRemoveFinally();

            SyncObjectCollection<T> neweritems = new SyncObjectCollection<T>();

            foreach (var item in this.Where(item => partnerKnowledge.IsNewer(item.UpdateReplica, item.UpdateTicks)))
            {
                if (!item.ShouldFinallyBeDeleted())
                {
                    await neweritems.AddAsync(item);
                }
            }

            return neweritems;
        }

        /// <summary>
        /// Last writer wins, compared by UpdateTicks. Own knowledge only advances for items
        /// actually taken over. On equal ticks the own copy stays. partnerReplicaId is not read.
        /// </summary>
        public void Merge(Guid partnerReplicaId, ISyncObjectCollection<T> partnerData, SyncKnowledge ownKnowledge)
        {
            AutoRemoveFinally();

            foreach (T partnerItem in partnerData)
            {
                // if partnerItem will finally be deleted on partners side, then we can skip it
                // It's not necessary to save this item cause next time the replication is saved on partnerside it wont be replicated again.
                if (partnerItem.ShouldFinallyBeDeleted()) continue;

                // Items are matched by GlobalId, which takes a linear scan per partner item.
                T ownitem = this.FirstOrDefault(item => partnerItem.GlobalId == item.GlobalId);

                if (ownitem != null)
                {
                    if(partnerItem.UpdateTicks > ownitem.UpdateTicks)
                    {
                        Update(ownitem, partnerItem);
                        ownKnowledge.Update(partnerItem.UpdateReplica, partnerItem.UpdateTicks);
                    }
                }
                else
                {
                    Add(partnerItem);
                    ownKnowledge.Update(partnerItem.UpdateReplica, partnerItem.UpdateTicks);
                }
            }
        }

        /// <summary>
        /// Unlike Merge, backup items always overwrite own items. Each item is re-stamped with the
        /// current time so the restored state spreads as a new change.
        /// </summary>
        public void Restore(ISyncObjectCollection<T> backupData, SyncKnowledge ownKnowledge)
        {
            AutoRemoveFinally();

            foreach (T partnerItem in backupData)
            {
                // if partnerItem will finally be deleted on partners side, then we can skip it
                // It's not necessary to save this item cause next time the replication is saved on partnerside it wont be replicated again.
                if (partnerItem.ShouldFinallyBeDeleted()) continue;

                T ownitem = this.FirstOrDefault(item => partnerItem.GlobalId == item.GlobalId);

                // This mutates the backup's item object itself, which is then stored here.
                partnerItem.Update(partnerItem.UpdateReplica, ownKnowledge);

                if (ownitem != null)
                {
                    Update(ownitem, partnerItem);
                }
                else
                {
                    Add(partnerItem);
                }
            }
        }

        public async Task RestoreAsync(ISyncObjectCollection<T> backupData, SyncKnowledge ownKnowledge)
        {
            AutoRemoveFinally();

            foreach (T partnerItem in backupData)
            {
                // if partnerItem will finally be deleted on partners side, then we can skip it
                // It's not necessary to save this item cause next time the replication is saved on partnerside it wont be replicated again.
                if (partnerItem.ShouldFinallyBeDeleted()) continue;

                T ownitem = this.FirstOrDefault(item => partnerItem.GlobalId == item.GlobalId);

                partnerItem.Update(partnerItem.UpdateReplica, ownKnowledge);

                if (ownitem != null)
                {
                    await UpdateAsync(ownitem, partnerItem);
                }
                else
                {
                    await AddAsync(partnerItem);
                }
            }
        }

        public async Task MergeAsync(Guid partnerReplicaId, ISyncObjectCollection<T> partnerData, SyncKnowledge ownKnowledge)
        {
            AutoRemoveFinally();
            foreach (T partnerItem in partnerData)
            {
                // if partnerItem will finally be deleted on partners side, then we can skip it
                // It's not necessary to save this item cause next time the replication is saved on partnerside it wont be replicated again.
                if (partnerItem.ShouldFinallyBeDeleted()) continue;

                T ownitem = this.FirstOrDefault(item => partnerItem.GlobalId == item.GlobalId);

                if (ownitem != null)
                {
                    if (partnerItem.UpdateTicks > ownitem.UpdateTicks)
                    {
                        await UpdateAsync(ownitem, partnerItem);
                        ownKnowledge.Update(partnerItem.UpdateReplica, partnerItem.UpdateTicks);
                    }
                }
                else
                {
                    await AddAsync(partnerItem);
                    ownKnowledge.Update(partnerItem.UpdateReplica, partnerItem.UpdateTicks);
                }
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it to persist.
        /// </summary>
        public virtual void Save(Guid ownReplicaId, SyncKnowledge ownKnowledge)
        {

        }

        public virtual async Task SaveAsync(Guid ownReplicaId, SyncKnowledge ownKnowledge)
        {
           
        }
    }
}
