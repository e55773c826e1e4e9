/*
 * SyncKnowledge keeps one SyncVersion per replica, holding the highest tick stamp known from that
 * replica. Items are compared with a partner's knowledge to decide what that partner still lacks.
 * SyncKnowledges holds one knowledge per KnowledgeTypes value.
 */
namespace DALTEDOR.Sync
{
    public class SyncKnowledge : List<SyncVersion>
    {
        public SyncVersion GetSyncVersion(Guid replicaId)
        {
            // An unknown replica is added with ticks -1. Lookups through IsNewer therefore grow
            // the list, and any item with non-negative ticks from a new replica counts as newer.
            SyncVersion version = this.FirstOrDefault(syncversion => syncversion.Replica == replicaId);
            if (version == null)
            {
                version = new SyncVersion(replicaId, -1);
                Add(version);
            }

            return version;
        }

        public bool IsNewer(SyncVersion itemVersion)
        {
            var knowledgeVersion = GetSyncVersion(itemVersion.Replica);

            // Example: the knowledge holds 100 for this replica. An item at 150 is newer, and an
            // item at 100 is not.
            return itemVersion.Ticks > knowledgeVersion.Ticks;
        }

        public bool IsNewer(Guid itemVersionReplica, long itemVersionTicks)
        {
            var knowledgeVersion = GetSyncVersion(itemVersionReplica);

            return itemVersionTicks > knowledgeVersion.Ticks;
        }

        public void Update(Guid updateReplica, long updateTicks)
        {
            SyncVersion syncVersion = this.FirstOrDefault(v => v.Replica == updateReplica);

            if (syncVersion == null)
            {
                var newsyncVersion = new SyncVersion(updateReplica, updateTicks);
                Add(newsyncVersion);
            }
            else
            {
                // Ticks only move forward. An update with 90 when 100 is stored changes nothing.
                if (syncVersion.Ticks < updateTicks)
                {
                    syncVersion.Ticks = updateTicks;
                }
            }
        }
    }

    public class SyncKnowledges : Dictionary<KnowledgeTypes, SyncKnowledge>
    {
        public SyncKnowledge GetSyncKnowledge(KnowledgeTypes knowledgeType)
        {
            // The indexer throws KeyNotFoundException when no knowledge was set for this type.
            return this[knowledgeType];
        }

        public void SetSyncKnowledge(KnowledgeTypes knowledgeType, SyncKnowledge syncKnowledge)
        {
            this[knowledgeType] = syncKnowledge;
        }
    }

    public class SyncVersion
    {
        public override string ToString()
        {
            // Ticks 0 is printed as uninitialized. Ticks -1 from the lookup path is printed as
            // uninitialized too.
            if (Ticks > 0)
            {
                // The ticks are read as DateTime ticks and printed in the sortable "s" format.
                return $"SyncVersion {Replica:D} @{new DateTime(Ticks):s}";
            }

            return $"SyncVersion {Replica:D} uninitialized";
        }

        public Guid Replica { get; set; }
        public long Ticks { get; set; }

        public SyncVersion()
        {
            // do nothing
        }

        public SyncVersion(Guid replicaId, long ticks)
        {
            this.Replica = replicaId;
            this.Ticks = ticks;
        }

        public SyncVersion(Guid replicaId) : this(replicaId, -1)
        {
            // The -1 from the chained constructor is replaced at once by the current UTC ticks.
            UpdateTicks();
        }

        public void UpdateTicks()
        {
            Ticks = DateTime.UtcNow.Ticks;
        }
    }
}
