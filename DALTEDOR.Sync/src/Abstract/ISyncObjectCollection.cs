/*
 * A collection of syncable items with the operations one replication round needs: purging
 * long-deleted items, extracting items newer than a partner's knowledge, merging or restoring
 * incoming data against own knowledge, and saving. Most of these operations also have a
 * Task-returning form.
 */
namespace DALTEDOR.Sync.Abstract
{
    public interface ISyncObjectCollection<T>
        : ICollection<T>
        where T : ISyncable
    {
        void RemoveFinally();

        void AutoRemoveFinally();

        ISyncObjectCollection<T> ExtractNewerItems(SyncKnowledge partnerKnowledge);

        Task<ISyncObjectCollection<T>> ExtractNewerItemsAsync(SyncKnowledge partnerKnowledge);

        void Merge(Guid partnerReplicaId, ISyncObjectCollection<T> partnerData, SyncKnowledge ownKnowledge);

        Task MergeAsync(Guid partnerReplicaId, ISyncObjectCollection<T> partnerData, SyncKnowledge ownKnowledge);

        void Restore(ISyncObjectCollection<T> backupData, SyncKnowledge ownKnowledge);

        Task RestoreAsync(ISyncObjectCollection<T> backupData, SyncKnowledge ownKnowledge);

        void Save(Guid ownReplicaId, SyncKnowledge ownKnowledge);

        Task SaveAsync(Guid ownReplicaId, SyncKnowledge ownKnowledge);
    }
}
