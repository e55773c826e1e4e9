/*
 * Serves one inclinometer sync with a partner replica for a given company and project.
 * GetOurSyncKnowledge returns this replica's id, name and stored knowledge without any data.
 * GetOurNewData reloads both collections and extracts the items the partner's knowledge lacks.
 * MergeOurDataWithPartnerData reloads the collections, merges the partner's payload into them,
 * saves it and saves the project. The two collection instances are injected once and reset by Init
 * at the start of each call, so overlapping calls on one manager share their state.
 */
using System;
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.Synchronisation.Abstract;
using NLog;
using DALTEDOR.Sync;
using DALTEDOR.Sync.BusinessObjects;
using DALTEDOR.Sync.Concrete;
using DeviceInfo = BRADENO.BusinessObjects.DeviceInfo;

namespace BRADENO.ServiceLayer.Synchronisation.Concrete
{
  public class SyncInclinometerDataManager: ISyncInclinometerDataManager, IDisposable
  {
    private readonly ICompanyDataService _companyDataService;
    private readonly IProjectDataService _projectDataService;

    /// <summary>
    /// Declared with the base type, but the constructor accepts only the concrete subclasses, so
    /// the casts to them before Init succeed.
    /// </summary>
    private readonly SyncObjectCollection<InDeviceMeasuringPointDto>
      _syncInDeviceMeasuringPointCollection;

    private readonly SyncObjectCollection<InMeasurementDto>
      _syncInMeasurementCollection;

    private readonly Logger _logger = LogManager.GetLogger("SyncInclinometerDataManager");

    public SyncInclinometerDataManager(ICompanyDataService companyDataService,
      IProjectDataService projectDataService,
      SyncInDeviceMeasuringPointCollection syncInDeviceMeasuringPointCollection,
      SyncInMeasurementCollection syncInMeasurementCollection
      )
    {
      _companyDataService = companyDataService;
      _projectDataService = projectDataService;

      _syncInDeviceMeasuringPointCollection = syncInDeviceMeasuringPointCollection;
      _syncInMeasurementCollection = syncInMeasurementCollection;
    }

    public void Dispose()
    {
      
    }

    /// <summary>
    /// ReplicaName joins company, project and device: a company "A" with a project "B" gives "A.B@"
    /// followed by the device name. The lookups sit outside any try block, so their failures reach
    /// the caller.
    /// </summary>
    public SyncDataPackageDto
      GetOurSyncKnowledge(Guid companyGlobalId, Guid projectGlobalId, 
        bool destSrcSync)
    {
      var ourCompany = _companyDataService.Get(companyGlobalId);
      var ourProject =
        _projectDataService.Get(companyGlobalId, projectGlobalId, "");
      return new SyncDataPackageDto
      {
        ReplicaId = ourCompany.SyncReplica,
        ReplicaName = ourCompany.Name + "." + ourProject.Name + "@" + DeviceInfo.DeviceNameWithOperationSystem,
        Knowledge = ourProject.SyncKnowledgeInclinoData,
        DestSrcSync = destSrcSync
      };
    }

    public SyncDataPackageDto<SyncInclinometerDataDto> GetOurNewData(
      Guid companyGlobalId, Guid projectGlobalId, Guid partnerReplica, SyncKnowledge partnerKnowledge)
    {
      // Fetched before the try block because the catch block also needs ourCompany for its error
      // payload.
      var ourCompany = _companyDataService.Get(companyGlobalId);
      var ourProject =
        _projectDataService.Get(companyGlobalId, projectGlobalId,
          "");
      try
      {
        ((SyncInDeviceMeasuringPointCollection)_syncInDeviceMeasuringPointCollection).Init(companyGlobalId,
          projectGlobalId);
        ((SyncInMeasurementCollection)_syncInMeasurementCollection).Init(companyGlobalId,
          projectGlobalId);
        var ourDataDto = new SyncInclinometerDataDto(
          _syncInDeviceMeasuringPointCollection,
          _syncInMeasurementCollection);

        var dto = new SyncDataPackageDto<SyncInclinometerDataDto>
        {
          ReplicaId = ourCompany.SyncReplica,
          ReplicaName = ourCompany.Name + "." + ourProject.Name + "@" + DeviceInfo.DeviceNameWithOperationSystem,
          Knowledge = ourProject.SyncKnowledgeInclinoData,
          Data = null
        };
        var newDataDto = ourDataDto.ExtractNewerItems(partnerKnowledge);
        dto.Data = newDataDto;
        dto.ReturnCode = SyncReturnCodes.Success;

        // Assigns back the knowledge read from this same property above, then saves the project.
        ourProject.SyncKnowledgeInclinoData = dto.Knowledge;

        _projectDataService.Save(ourProject, true, true, null);

        return dto;
      }
      catch (Exception ex)
      {
        _logger.Error(ex, "GetInclinometerDataSyncData failed");
        // The error payload has null knowledge and data, and its name leaves out the project, for
        // example "A@" followed by the device name.
        var dto = new SyncDataPackageDto<SyncInclinometerDataDto>()
        {
          ReplicaId = ourCompany.SyncReplica,
          ReplicaName = ourCompany.Name  + "@" + DeviceInfo.DeviceNameWithOperationSystem,
          Knowledge = null,
          Data = null,
          ReturnCode = SyncReturnCodes.UnknownError
        };

        return dto;
      }
    }

    public SyncReturnCodes MergeOurDataWithPartnerData(
      Guid companyGlobalId, Guid projectGlobalId, Guid partnerReplica,
      SyncInclinometerDataDto partnerDataDto)
    {
      try
      {
        var ourProject =
          _projectDataService.Get(companyGlobalId, projectGlobalId,
            "");
        ((SyncInDeviceMeasuringPointCollection)_syncInDeviceMeasuringPointCollection).Init(companyGlobalId,
          projectGlobalId);
        ((SyncInMeasurementCollection)_syncInMeasurementCollection).Init(companyGlobalId,
          projectGlobalId);
        var ourDataDto =
          new SyncInclinometerDataDto(_syncInDeviceMeasuringPointCollection,_syncInMeasurementCollection);

        // The project's GlobalId is passed as the own replica id. The project is saved afterwards,
        // holding the same knowledge object that was handed to the merge.
        ourDataDto.Merge(partnerReplica, partnerDataDto, ourProject.GlobalId, ourProject.SyncKnowledgeInclinoData);
        
        _projectDataService.Save(ourProject, true, true, null);

        return SyncReturnCodes.Success;
      }
      catch (Exception ex)
      {
        // Any failure, including a missing project or a failed Init, becomes UnknownError.
        // Measuring-point changes saved before a later failure stay saved.
        _logger.Error(ex, "SetInclinometerDataSyncData failed");
        return SyncReturnCodes.UnknownError;
      }
    }
  }
}
