/*
 * Declares a service that lists USB drives, selects one, and syncs data in either or both
 * directions, reporting progress through a FileSyncStats callback.
 */
using BRADENO.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;

namespace BRADENO.ServiceLayer.DataService.Abstract
{
    public interface IUsbSyncService
    {
        IEnumerable<DriveInfo> GetAvailableUsbSticks();

        bool SetUsbStick(DriveInfo drive);

        /// <summary>
        /// A settable delegate, so callers assign or replace a single handler rather than
        /// subscribing to an event.
        /// </summary>
        Action<FileSyncStats> OnProgressChanged { get; set; }

        bool IsReady { get; }

        void Sync();

        void SyncFromUsbDrive();

        void SyncToUsbDrive();

        void Dispose();

        string GetUsbPath();

        string GetDataPath();
    }
}
