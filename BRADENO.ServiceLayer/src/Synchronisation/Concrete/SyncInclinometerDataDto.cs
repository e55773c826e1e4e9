/*
 * Bundles the measuring-point and measurement sync collections into one payload and passes each
 * sync step to both, always measuring points first. The parameterless constructor builds plain
 * framework collections. The other constructor takes loaded collections, such as the ones
 * GetOurNewData and MergeOurDataWithPartnerData initialise.
 */
using System;
using System.Threading.Tasks;
using DALTEDOR.Sync;
using DALTEDOR.Sync.Abstract;
using DALTEDOR.Sync.BusinessObjects;
using DALTEDOR.Sync.Concrete;

namespace BRADENO.ServiceLayer.Synchronisation.Concrete
{
  public class SyncInclinometerDataDto
  {
    public ISyncObjectCollection<InDeviceMeasuringPointDto> InDeviceMeasuringPoints;

    public ISyncObjectCollection<InMeasurementDto> InMeasurements;

    public SyncInclinometerDataDto() : this(
      new SyncObjectCollection<InDeviceMeasuringPointDto>(),
      new SyncObjectCollection<InMeasurementDto>())
    {
    }

    public SyncInclinometerDataDto(
      ISyncObjectCollection<InDeviceMeasuringPointDto> inDeviceMeasuringPoints,
      ISyncObjectCollection<InMeasurementDto> inMeasurements)
    {
      InDeviceMeasuringPoints = inDeviceMeasuringPoints;
      InMeasurements = inMeasurements;
    }

    public void RemoveFinally()
    {
      InDeviceMeasuringPoints.RemoveFinally();
      InMeasurements.RemoveFinally();
    }

    /// <summary>
    /// Returns a new payload that holds only the items newer than partnerKnowledge. The initializer
    /// replaces the empty collections made by the parameterless constructor.
    /// </summary>
    public SyncInclinometerDataDto ExtractNewerItems(
      SyncKnowledge partnerKnowledge)
    {
      return new SyncInclinometerDataDto
      {
        InDeviceMeasuringPoints =
          InDeviceMeasuringPoints.ExtractNewerItems(partnerKnowledge),
        InMeasurements =
          InMeasurements.ExtractNewerItems(partnerKnowledge)
      };
    }

    public async Task<SyncInclinometerDataDto>
      ExtractNewerItemsAsync(SyncKnowledge partnerKnowledge)
    {
      // The two extractions are awaited one after the other, not in parallel.
      var dto = new SyncInclinometerDataDto
      {
        InDeviceMeasuringPoints =
          await InDeviceMeasuringPoints.ExtractNewerItemsAsync(
            partnerKnowledge),
        InMeasurements =
          await InMeasurements.ExtractNewerItemsAsync(partnerKnowledge)
      };

      return dto;
    }

    /// <summary>
    /// Each collection is merged and then saved before the next one starts. If the measuring-point
    /// merge or save throws, the measurements are neither merged nor saved.
    /// </summary>
    public void Merge(Guid partnerReplica, SyncInclinometerDataDto partnerDataDto, Guid ownReplicaId, SyncKnowledge ownKnowledge)
    {
      InDeviceMeasuringPoints.Merge(partnerReplica, partnerDataDto.InDeviceMeasuringPoints, ownKnowledge);
      InDeviceMeasuringPoints.Save(ownReplicaId, ownKnowledge);
      
      InMeasurements.Merge(partnerReplica, partnerDataDto.InMeasurements, ownKnowledge);
      InMeasurements.Save(ownReplicaId, ownKnowledge);      
    }

    public async Task MergeAsync(Guid partnerReplica,
      SyncInclinometerDataDto partnerDataDto,
      Guid ownReplicaId, SyncKnowledge ownKnowledge)
    {
      await InDeviceMeasuringPoints.MergeAsync(partnerReplica,
        partnerDataDto.InDeviceMeasuringPoints, ownKnowledge);
      await InDeviceMeasuringPoints.SaveAsync(ownReplicaId, ownKnowledge);
      await InMeasurements.MergeAsync(partnerReplica,
        partnerDataDto.InMeasurements, ownKnowledge);
      await InMeasurements.SaveAsync(ownReplicaId, ownKnowledge);
    }
  }
}
