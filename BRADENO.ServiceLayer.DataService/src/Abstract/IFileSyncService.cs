/*
 * Contract for syncing files between a local and a remote directory, one way or both ways,
 * reporting FileSyncStats through a progress callback.
 */
using System;
using BRADENO.BusinessObjects;

namespace BRADENO.ServiceLayer.DataService.Abstract;

public interface IFileSyncService
{
    public bool SetLocalDir(string dir);
    public bool SetRemoteDir(string dir);
    public void SyncLocalToRemote();
    public void SyncRemoteToLocal();
    public void Sync();
    public Action<FileSyncStats> OnProgressChanged { get; set; }
    public bool IsReady { get; }
    public void Dispose();
}
