/*
 * Holds the replication stamps for one item: which replica created and last changed it, with UTC
 * tick times, plus soft-delete state. Init, Update, Delete and Undelete each stamp the current UTC
 * ticks and pass the updating replica and ticks to the given SyncKnowledge, so that knowledge
 * keeps up with the items. Deleting only sets a flag, and the item becomes due for removal
 * DaysUntilFinalDeletion days later.
 */
namespace DALTEDOR.Sync.Abstract
{
    public abstract class BaseSyncableObject
        : ISyncable
    {
        public const int DaysUntilFinalDeletion = 180;
        public Guid GlobalId { get; set; }
        public Guid CreateReplica { get; set; }
        public long CreateTicks { get; set; }
        public Guid UpdateReplica { get; set; }
        public long UpdateTicks { get; set; }
        public Guid DeleteReplica { get; set; }
        public DateTime? DeletionDate { get; set; }
        public bool Deleted { get; set; }

        public bool SyncDataInitialized()
        {
            // The item counts as initialized unless the creator replica is Guid.Empty and
            // CreateTicks is zero together, so either one being set is enough.
            return !(CreateReplica == Guid.Empty && CreateTicks == 0);
        }

        public void Init(Guid serverReplica, SyncKnowledge syncKnowledge)
        {
            CreateReplica = UpdateReplica = serverReplica;
            CreateTicks = UpdateTicks = DateTime.UtcNow.Ticks;
            syncKnowledge.Update(UpdateReplica, UpdateTicks);
        }

        public void Update(Guid replica, SyncKnowledge syncKnowledge)
        {
            UpdateReplica = replica;
            UpdateTicks = DateTime.UtcNow.Ticks;
            syncKnowledge.Update(UpdateReplica, UpdateTicks);
        }

        public void Delete(Guid replica, SyncKnowledge syncKnowledge)
        {
            DeleteReplica = replica;
            DeletionDate = DateTime.UtcNow;
            Deleted = true;

            // Delete goes through Update so the deletion is stamped and recorded in knowledge like
            // any edit, which lets partners receive it as a newer item.
            Update(replica, syncKnowledge);
        }

        public void Undelete(Guid replica, SyncKnowledge syncKnowledge)
        {
            DeleteReplica = Guid.Empty;
            DeletionDate = null;
            Deleted = false;

            Update(replica, syncKnowledge);
        }

        public bool ShouldFinallyBeDeleted()
        {
            // A null DeletionDate makes the lifted comparison false. Example: an item deleted on
            // day 0 returns true only after day 180.
            return Deleted && DeletionDate?.AddDays(DaysUntilFinalDeletion) < DateTime.UtcNow;
        }
    }
}
