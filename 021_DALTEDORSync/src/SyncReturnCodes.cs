namespace DALTEDOR.Sync
{
    /// <summary>
    /// Outcome code carried in every sync data package.
    /// </summary>
    public enum SyncReturnCodes
    {
        Ok = 0,
        ProjectNotFound = 1,
        InDeviceNotFound = 2,
        AccessDenied = 3,
        Error = 4
    }
}
