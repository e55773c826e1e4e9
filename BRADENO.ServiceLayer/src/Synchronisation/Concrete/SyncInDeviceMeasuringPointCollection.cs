/*
 * Bridges the stored measuring-point records, read and written through IMLevelDataService, and the
 * sync framework's DTO collection. Init loads one company's and project's records into the base
 * collection as DTOs. The overridden Add, Update and Remove each record a change made during a
 * merge and then pass it on to the base collection. Save writes the recorded changes back to the
 * data service: deletions first, then updates, then additions. Init must run before a merge so
 * that the ids are set and the pending lists are empty, and SaveAsync simply runs Save.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.DataService.Abstract;
using NLog;
using DALTEDOR.Sync;
using DALTEDOR.Sync.BusinessObjects;
using DALTEDOR.Sync.Concrete;
using ResultType = BRADENO.BusinessObjects.ResultTypes;

namespace BRADENO.ServiceLayer.Synchronisation.Concrete
{
  public class SyncInDeviceMeasuringPointCollection : SyncObjectCollection<InDeviceMeasuringPointDto>
  {
    /// <summary>
    /// Used both to read records in Init and to write the queued changes in Save.
    /// </summary>
    private readonly IMLevelDataService _mLevelDataManager;

    /// <summary>
    /// Set only by Init, and used by every data-service call and log line in Save.
    /// </summary>
    private Guid _companyGlobalId;

    private Guid _projectGlobalId;

    private readonly Logger _logger = LogManager.GetLogger("SyncInDeviceMeasuringPointCollection");

    /// <summary>
    /// These three lists are emptied in Init, so on a reused instance Save applies only the changes
    /// of the merge since the last Init.
    /// </summary>
    private readonly List<InDeviceMeasuringPointDto> _itemsToAdd =
      new();

    private readonly List<InDeviceMeasuringPointDto> _itemsToUpdate =
      new();

    private readonly List<InDeviceMeasuringPointDto> _itemsToDelete =
      new();

    public SyncInDeviceMeasuringPointCollection(
      IMLevelDataService mLevelDataManager)
    {
      _mLevelDataManager = mLevelDataManager;
    }

    /// <summary>
    /// Resets the base collection and all pending lists before loading, so one instance can be
    /// reused for another company or project. Each stored record is copied field by field into a
    /// DTO.
    /// </summary>
    public void Init(Guid companyGlobalId, Guid projectGlobalId)
    {
      _companyGlobalId = companyGlobalId;
      _projectGlobalId = projectGlobalId;

      InnerArray.Clear();
      _itemsToAdd.Clear();
      _itemsToUpdate.Clear();
      _itemsToDelete.Clear();

      var ourMLevels =
        _mLevelDataManager.Get(_companyGlobalId, _projectGlobalId, true);

      foreach (var ourMLevel in ourMLevels)
      {
        // ProjectGlobalId comes from the parameter, not from the record. The DTO carries no
        // company id, so Save adds the company from the field.
        var inDeviceMeasuringPoint = new InDeviceMeasuringPointDto()
        {
          CreateReplica = ourMLevel.CreateReplica,
          CreateTicks = ourMLevel.CreateTicks,
          Deleted = ourMLevel.Deleted,
          DeleteReplica = ourMLevel.DeleteReplica,
          DeletionDate = ourMLevel.DeletionDate,
          GlobalId = ourMLevel.GlobalId,
          UpdateReplica = ourMLevel.UpdateReplica,
          UpdateTicks = ourMLevel.UpdateTicks,

          CalibrationDiameter = ourMLevel.CalibrationDiameter,
          Description = ourMLevel.Description,
          InstallationDate = ourMLevel.InstallationDate,
          Name = ourMLevel.Name,
          NominalBoreDiameter = ourMLevel.NominalBoreDiameter,
          Orientation = (OrientationDto)ourMLevel.Orientation,
          Praefix = ourMLevel.Praefix,
          ProjectGlobalId = projectGlobalId,
          Rfid = ourMLevel.Rfid,
          UserDefined1 = ourMLevel.UserDefined1,
          UserDefined2 = ourMLevel.UserDefined2,
          UserDefined3 = ourMLevel.UserDefined3
        };
        // Adds straight to InnerArray instead of calling the overridden Add, so loaded records are
        // not queued as new and are not written back by Save.
        InnerArray.Add(inDeviceMeasuringPoint);
      }
    }

    /// <summary>
    /// Every call is queued, with no duplicate check. An item added twice is therefore saved twice.
    /// </summary>
    public override void Add(InDeviceMeasuringPointDto item)
    {
      _itemsToAdd.Add(item);

      base.Add(item);
    }

    /// <summary>
    /// Queues the new version only; Save later looks up the stored record by newItem.GlobalId.
    /// </summary>
    public override void Update(InDeviceMeasuringPointDto itemToBeUpdated,
      InDeviceMeasuringPointDto newItem)
    {
      _itemsToUpdate.Add(newItem);

      base.Update(itemToBeUpdated, newItem);
    }

    /// <summary>
    /// The item is queued before the base removal and whatever it returns, so Save deletes it from
    /// the store even when base.Remove returns false.
    /// </summary>
    public override bool Remove(InDeviceMeasuringPointDto item)
    {
      _itemsToDelete.Add(item);

      return base.Remove(item);
    }

    /// <summary>
    /// ownReplicaId and ownKnowledge are not used here. The pending lists are not cleared
    /// afterwards, so calling Save twice without Init repeats the same writes.
    /// </summary>
    public override void Save(Guid ownReplicaId, SyncKnowledge ownKnowledge)
    {
      _logger.Info($"{_itemsToDelete.Count} to delete");
      foreach (var item in _itemsToDelete)
      {
        // RemoveFinallyAsync runs synchronously, so "Deleted" is logged after the removal, and
        // a failed removal throws out of Save.
        _mLevelDataManager.RemoveFinallyAsync(_companyGlobalId, _projectGlobalId,
          item.GlobalId);
        _logger.Info($"Deleted {item.Name} {item.GlobalId} in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
      }

      _logger.Info($"{_itemsToUpdate.Count} to update");
      foreach (var inDeviceMeasuringPoint in _itemsToUpdate)
      {
        // The stored record must already exist; if it is missing, a Fatal entry is logged and the
        // loop moves on to the next item.
        var ourMLevel = _mLevelDataManager.Get(_companyGlobalId, _projectGlobalId,
          inDeviceMeasuringPoint.GlobalId, null);
        if (ourMLevel == null)
        {
          _logger.Fatal($"MLevel {inDeviceMeasuringPoint.GlobalId} not found in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
          continue;
        }

        // Copies every synced field except GlobalId, so the record keeps its identity and its
        // company and project.
        ourMLevel.CreateReplica = inDeviceMeasuringPoint.CreateReplica;
        ourMLevel.CreateTicks = inDeviceMeasuringPoint.CreateTicks;
        ourMLevel.Deleted = inDeviceMeasuringPoint.Deleted;
        ourMLevel.DeleteReplica = inDeviceMeasuringPoint.DeleteReplica;
        ourMLevel.DeletionDate = inDeviceMeasuringPoint.DeletionDate;
        ourMLevel.UpdateReplica = inDeviceMeasuringPoint.UpdateReplica;
        ourMLevel.UpdateTicks = inDeviceMeasuringPoint.UpdateTicks;

        ourMLevel.CalibrationDiameter = inDeviceMeasuringPoint.CalibrationDiameter;
        ourMLevel.Description = inDeviceMeasuringPoint.Description;
        ourMLevel.InstallationDate = inDeviceMeasuringPoint.InstallationDate;
        ourMLevel.Name = inDeviceMeasuringPoint.Name;
        ourMLevel.NominalBoreDiameter = inDeviceMeasuringPoint.NominalBoreDiameter;
        ourMLevel.Orientation = (SELDANOR.Drivers.Orientierung)inDeviceMeasuringPoint.Orientation;
        ourMLevel.Praefix = inDeviceMeasuringPoint.Praefix;
        ourMLevel.Rfid = inDeviceMeasuringPoint.Rfid;
        ourMLevel.UserDefined1 = inDeviceMeasuringPoint.UserDefined1;
        ourMLevel.UserDefined2 = inDeviceMeasuringPoint.UserDefined2;
        ourMLevel.UserDefined3 = inDeviceMeasuringPoint.UserDefined3;
        
        // A failed save is logged rather than thrown, so the remaining updates and additions still
        // run.
        var result = _mLevelDataManager.Save(ourMLevel, true, false, null);
        if (result.ResultType == ResultType.Success)
        {
          _logger.Info($"Updated {ourMLevel.Name} {ourMLevel.GlobalId} in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
        }
        else
        {
          _logger.Error($"Update failed {ourMLevel.Name} {ourMLevel.GlobalId} in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
        }
      }

      _logger.Info($"{_itemsToAdd.Count} to add");
      foreach (var inDeviceMeasuringPoint in _itemsToAdd)
      {
        // New records get their company and project from the fields set by Init.
        var ourMLevel =
          new MLevel
          {
            CreateReplica = inDeviceMeasuringPoint.CreateReplica,
            CreateTicks = inDeviceMeasuringPoint.CreateTicks,
            Deleted = inDeviceMeasuringPoint.Deleted,
            DeleteReplica = inDeviceMeasuringPoint.DeleteReplica,
            DeletionDate = inDeviceMeasuringPoint.DeletionDate,
            GlobalId = inDeviceMeasuringPoint.GlobalId,
            UpdateReplica = inDeviceMeasuringPoint.UpdateReplica,
            UpdateTicks = inDeviceMeasuringPoint.UpdateTicks,

            Description = inDeviceMeasuringPoint.Description,
            InstallationDate = inDeviceMeasuringPoint.InstallationDate,
            Name = inDeviceMeasuringPoint.Name,
            Orientation = (SELDANOR.Drivers.Orientierung)inDeviceMeasuringPoint.Orientation,

            CompanyGlobalId = _companyGlobalId,
            ProjectGlobalId = _projectGlobalId,

            CalibrationDiameter = inDeviceMeasuringPoint.CalibrationDiameter,
            NominalBoreDiameter = inDeviceMeasuringPoint.NominalBoreDiameter,
            Praefix = inDeviceMeasuringPoint.Praefix,
            Rfid = inDeviceMeasuringPoint.Rfid,
            UserDefined1 = inDeviceMeasuringPoint.UserDefined1,
            UserDefined2 = inDeviceMeasuringPoint.UserDefined2,
            UserDefined3 = inDeviceMeasuringPoint.UserDefined3
          };

        var result = _mLevelDataManager.Save(ourMLevel, true, false, null);
        if (result.ResultType == ResultType.Success)
        {
          _logger.Info($"Created {ourMLevel.Name} {ourMLevel.GlobalId} in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
        }
        else
        {
          _logger.Error($"Create failed {ourMLevel.Name} {ourMLevel.GlobalId} in Company:{_companyGlobalId}, Project:{_projectGlobalId}");
        }
      }
    }

    /// <summary>
    /// All work is done synchronously before a completed task is returned.
    /// </summary>
    public override Task SaveAsync(Guid ownReplicaId, SyncKnowledge ownKnowledge)
    {
      Save(ownReplicaId, ownKnowledge);
      return Task.Delay(0);
    }
  }

}
