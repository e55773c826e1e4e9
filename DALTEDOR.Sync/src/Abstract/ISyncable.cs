/*
 * Contract for items the sync engine carries: a global id, create, update and delete replica and
 * tick stamps, a soft-delete flag, and methods that stamp changes into a SyncKnowledge.
 */
namespace DALTEDOR.Sync.Abstract
{
    public interface ISyncable
    {
        Guid GlobalId { get; set; }
        Guid CreateReplica { get; set; }
        long CreateTicks { get; set; }
        Guid UpdateReplica { get; set; }
        long UpdateTicks { get; set; }
        Guid DeleteReplica { get; set; }
        DateTime? DeletionDate { get; set; }
        bool Deleted { get; set; }
        bool SyncDataInitialized();
        void Init(Guid serverReplica, SyncKnowledge syncKnowledge);
        void Update(Guid replica, SyncKnowledge syncKnowledge);
        void Delete(Guid replica, SyncKnowledge syncKnowledge);
        void Undelete(Guid replica, SyncKnowledge syncKnowledge);
        bool ShouldFinallyBeDeleted();
    }
}
