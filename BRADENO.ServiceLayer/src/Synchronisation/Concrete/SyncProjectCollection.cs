/*
 * Converts a company's stored projects to and from the sync framework's ProjectDto objects. Init
 * loads the company's projects into InnerArray as DTOs and empties the pending lists. The Add,
 * Update and Remove overrides then queue DTOs alongside the in-memory change. Save applies the
 * queued removals, updates and creations through the project data service. Init must run first,
 * because it sets the company id that every Save call uses.
 */
using System;
using System.Collections.Generic;
using NLog;
using DALTEDOR.Sync.BusinessObjects;
using DALTEDOR.Sync;
using DALTEDOR.Sync.Concrete;
using BRADENO.BusinessObjects;
using System.Threading.Tasks;
using BRADENO.ServiceLayer.DataService.Abstract;

namespace BRADENO.ServiceLayer.Synchronisation.Concrete
{
    /// <summary>
    /// The Sync collection for the Project table.
    /// </summary>
    public class SyncProjectCollection : SyncObjectCollection<ProjectDto>
    {
        /// <summary>
        /// Used to list the projects of a company, load one by id, save it and remove it.
        /// </summary>
        private readonly IProjectDataService _projectDataService;
        private readonly Logger _logger = LogManager.GetLogger("SyncProjectCollection");
        /// <summary>
        /// Set by Init; it stamps every saved project and scopes each lookup and removal in Save.
        /// </summary>
        private Guid _companyGlobalId;
        /// <summary>
        /// Filled only by the overrides below and emptied only by Init, so repeated Save calls
        /// without Init replay the same changes.
        /// </summary>
        private readonly List<ProjectDto> _itemsToAdd = new List<ProjectDto>();
        private readonly List<ProjectDto> _itemsToUpdate = new List<ProjectDto>();
        private readonly List<ProjectDto> _itemsToDelete = new List<ProjectDto>();

        public SyncProjectCollection(IProjectDataService projectDataService)
        {
            _projectDataService = projectDataService;
        }

        /// <summary>
        /// Initializes this collection.
        /// </summary>
        /// <param name="companyGlobalId">The unique company identifier.</param>
        public void Init(Guid companyGlobalId)
        {
            _companyGlobalId = companyGlobalId;

            // Clearing the items and the pending lists together lets one instance be reused for
            // another company.
            InnerArray.Clear();
            _itemsToAdd.Clear();
            _itemsToUpdate.Clear();
            _itemsToDelete.Clear();
            foreach (var prj in _projectDataService.Get(_companyGlobalId, true))
            {
                // The DTO carries only the name, description, archive flag, deletion state and the
                // replica and tick bookkeeping. The company id is supplied again from the
                // collection when Save writes the project.
                InnerArray.Add(new ProjectDto()
                {
                    GlobalId = prj.GlobalId,
                    Name = prj.Name,
                    Archived = prj.Archived,
                    Description = prj.Description,
                    UpdateTicks = prj.UpdateTicks,
                    UpdateReplica = prj.UpdateReplica,
                    CreateReplica = prj.CreateReplica,
                    CreateTicks = prj.CreateTicks,
                    DeleteReplica = prj.DeleteReplica,
                    DeletionDate = prj.DeletionDate,
                    Deleted = prj.Deleted
                });
            }
        }

        /// <summary>
        /// Add information that an item to be added.
        /// </summary>
        /// <param name="item">The ProjectDto object that is added.</param>
        public override void Add(ProjectDto item)
        {
            _itemsToAdd.Add(item);
            base.Add(item);
        }

        public override void Update(ProjectDto itemToBeUpdated, ProjectDto newItem)
        {
            _itemsToUpdate.Add(newItem);
            // Only the new version is queued; Save finds the stored project by its GlobalId.
            base.Update(itemToBeUpdated, newItem);
        }

        public override bool Remove(ProjectDto item)
        {
            // Queued before base.Remove and whatever it returns.
            _itemsToDelete.Add(item);
            return base.Remove(item);
        }

        /// <summary>
        /// Saves a collection of ProjectDto to the database.
        /// </summary>
        public override void Save(Guid ownReplicaId, SyncKnowledge ownKnowledge)
        {
            //we do not use the bulk-insert for performance reasons because there should be very less synchronisations of objects over the network

            // remove   
            _logger.Info($"{_itemsToDelete.Count} to delete");
            foreach (var item in _itemsToDelete)
            {
                // RemoveFinallyAsync runs synchronously, so the "Deleted" log line below follows
                // the removal, and a failed removal throws out of Save.
                _projectDataService.RemoveFinallyAsync(_companyGlobalId, item.GlobalId);
                _logger.Info($"Deleted {item.Name} {item.GlobalId} in Company:{_companyGlobalId}");
            }

            // update
            _logger.Info($"{_itemsToUpdate.Count} to update");
            // Each update loads the stored project and overwrites the synced fields; its GlobalId
            // stays as stored.
            foreach (var itemDto in _itemsToUpdate)
            {
                var item = _projectDataService.Get(_companyGlobalId, itemDto.GlobalId, "");
                item.CompanyGlobalId = _companyGlobalId;
                item.CreateReplica = itemDto.CreateReplica;
                item.CreateTicks = itemDto.CreateTicks;
                item.UpdateReplica = itemDto.UpdateReplica;
                item.UpdateTicks = itemDto.UpdateTicks;
                item.DeleteReplica = itemDto.DeleteReplica;
                item.DeletionDate = itemDto.DeletionDate;
                item.Deleted = itemDto.Deleted;
                item.Archived = itemDto.Archived;
                item.Description = itemDto.Description;
                item.Name = itemDto.Name;
                // A failed save is only logged, and the loop continues with the next project.
                if (_projectDataService.Save(item, true, false, null).ResultType == ResultTypes.Success)
                {
                    _logger.Info($"Updated {item.Name} {item.GlobalId} in Company:{_companyGlobalId}");
                }
                else
                {
                    _logger.Error($"Update failed {item.Name} {item.GlobalId} in Company:{_companyGlobalId}");
                }
            }

            // add
            _logger.Info($"{_itemsToAdd.Count} to add");
            // A new Project keeps the DTO's GlobalId, so later updates and removals find it by
            // that id.
            foreach (var itemDto in _itemsToAdd)
            {
                var item = new Project();
                item.CompanyGlobalId = _companyGlobalId;
                item.CreateReplica = itemDto.CreateReplica;
                item.CreateTicks = itemDto.CreateTicks;
                item.UpdateReplica = itemDto.UpdateReplica;
                item.UpdateTicks = itemDto.UpdateTicks;
                item.GlobalId = itemDto.GlobalId;
                item.DeleteReplica = itemDto.DeleteReplica;
                item.DeletionDate = itemDto.DeletionDate;
                item.Deleted = itemDto.Deleted;
                item.Archived = itemDto.Archived;
                item.Description = itemDto.Description;
                item.Name = itemDto.Name;
                if (_projectDataService.Save(item, true, false, null).ResultType == ResultTypes.Success)
                {
                    _logger.Info($"Created {item.Name} {item.GlobalId} in Company:{_companyGlobalId}");
                }
                else
                {
                    _logger.Error($"Create failed {item.Name} {item.GlobalId} in Company:{_companyGlobalId}");
                }
            }

        }

        /// <summary>
        /// There is no await, so Save runs synchronously and the returned task is already finished.
        /// An exception from Save is stored in the task rather than thrown at the call.
        /// </summary>
        public override async Task SaveAsync(Guid ownReplicaId, SyncKnowledge ownKnowledge)
        {
            Save(ownReplicaId, ownKnowledge);
        }
    }
}
