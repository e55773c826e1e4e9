/*
 * Envelope exchanged in a sync round. It holds the sender's replica id and name, its knowledge,
 * flags and a return code, and the generic form adds the data payload.
 */
namespace DALTEDOR.Sync
{
    public class SyncDataPackageDto
    {
        public Guid ReplicaId;
        public string ReplicaName;
        public SyncKnowledge Knowledge;
        public bool DestSrcSync;
        public SyncReturnCodes ReturnCode;
    }

    public class SyncDataPackageDto<T> : SyncDataPackageDto
    {
        public T Data;
    }
}
