/*
 * Result codes carried in SyncDataPackageDto.ReturnCode. Success is 0, so a package with no code
 * set reads as Success.
 */
namespace DALTEDOR.Sync
{
    public enum SyncReturnCodes
    {
        Success = 0,
        ProjectNotFound = 1,
        InDeviceNotFound = 2,
        AccessDenied = 3,
        UnknownError = 4,
        OutOfPartnerKnowledge = 5,
        ReplicaIdNotUnique = 6,
        InvalidPartnerSyncPackage = 7,
        ModifiedOnOurSide = 8
    }
}
