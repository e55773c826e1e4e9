/*
 * Wraps a project sync collection so it can be handed to a partner or filled from one. Extraction
 * builds a new instance holding only the items newer than the partner's knowledge. Merging folds
 * the partner's items into the wrapped collection and then saves it under the local replica id.
 * Each operation has a synchronous and an awaitable form that call the collection in the same
 * order.
 */
using BRADENO.ServiceLayer.DataService.Concrete;
using DALTEDOR.Sync.Abstract;
using DALTEDOR.Sync;
using DALTEDOR.Sync.BusinessObjects;
using DALTEDOR.Sync.Concrete;
using System;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.Synchronisation.Concrete
{
    public class SyncProjectDataDto
    {
        public ISyncObjectCollection<ProjectDto> Projects;

        /// <summary>
        /// Starts with an empty collection, which the object initializers in the extract methods
        /// then replace.
        /// </summary>
        public SyncProjectDataDto() : this(new SyncObjectCollection<ProjectDto>())
		{ }

        public SyncProjectDataDto(ISyncObjectCollection<ProjectDto> projects)
        {
            Projects = projects;
        }

        public void RemoveFinally()
		{
			Projects.RemoveFinally();
		}

        public SyncProjectDataDto ExtractNewerItems(SyncKnowledge partnerKnowledge)
        {
            // Only the extracted items go into the returned instance; this instance's own
            // collection stays as it is.
            return new SyncProjectDataDto { Projects = Projects.ExtractNewerItems(partnerKnowledge) };
        }

		public async Task<SyncProjectDataDto> ExtractNewerItemsAsync(SyncKnowledge partnerKnowledge)
		{
			return new SyncProjectDataDto { Projects = await Projects.ExtractNewerItemsAsync(partnerKnowledge) };
		}

		public void Merge(Guid partnerReplica, SyncProjectDataDto partnerData, Guid ownReplicaId, SyncKnowledge ownKnowledge)
        {
            // The merge must come first so that the save persists the merged state, using the same
            // knowledge object that was given to the merge.
            Projects.Merge(partnerReplica, partnerData.Projects, ownKnowledge);
            Projects.Save(ownReplicaId, ownKnowledge);
        }

        public async Task MergeAsync(Guid partnerReplica, SyncProjectDataDto partnerData, Guid ownReplicaId, SyncKnowledge ownKnowledge)
		{
			await Projects.MergeAsync(partnerReplica, partnerData.Projects, ownKnowledge);
            await Projects.SaveAsync(ownReplicaId, ownKnowledge);
		}
	}
}
