/*
 * Syncable project record with a name, a description and an archive flag, stamped through
 * BaseSyncableObject.
 */
using DALTEDOR.Sync.Abstract;

namespace DALTEDOR.Sync.BusinessObjects
{
    public class ProjectDto : BaseSyncableObject
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public bool Archived { get; set; }
    }
}
