/*
 * Syncable record for a measuring point, linked to its project through ProjectGlobalId. It
 * inherits all replication stamps from BaseSyncableObject.
 */
using DALTEDOR.Sync.Abstract;

namespace DALTEDOR.Sync.BusinessObjects;

public class InDeviceMeasuringPointDto : BaseSyncableObject
{
    public InDeviceMeasuringPointDto()
    {
    }

    public string? Rfid { get; set; }
    public string Name { get; set; }
    public Guid ProjectGlobalId { get; set; }
    public string? Description { get; set; }
    public OrientationDto Orientation { get; set; }
    public double NominalBoreDiameter { get; set; }
    public double CalibrationDiameter { get; set; }
    public DateTime InstallationDate { get; set; }
    /// <summary>
    /// These four strings start empty, so they are non-null on a new instance, while Name, Rfid and
    /// Description start as null.
    /// </summary>
    public string Praefix { get; set; } = string.Empty;
    public string UserDefined1 { get; set; } = string.Empty;
    public string UserDefined2 { get; set; } = string.Empty;
    public string UserDefined3 { get; set; } = string.Empty;
}
