/*
 * Links a removable drive to a file synchronizer that copies files between a local data directory
 * and a folder on that drive. The constructor reads the configuration once, and Init passes both
 * directories from it to the file sync service. SetUsbStick builds the drive folder, writes it
 * into that same configuration object, saves it, and reruns Init so the sync service gets the new
 * remote directory. The sync methods and the progress callback pass straight through to the sync
 * service, which this class disposes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using BRADENO.BusinessObjects;
using BRADENO.ServiceLayer.DataService.Abstract;

namespace BRADENO.ServiceLayer.DataService.Concrete
{
    public class UsbSyncService : IUsbSyncService, System.IDisposable
    {
        private readonly IConfigurationDataService _configurationDataService;
        private readonly IFileSyncService _fileSyncService;
        private readonly Logger _logger = LogManager.GetLogger("UsbSyncService");
        private readonly Configuration _config;

        public UsbSyncService(
            IConfigurationDataService configurationDataService,
            IFileSyncService fileSyncService)
        {
            _configurationDataService = configurationDataService;
            _config = _configurationDataService.Get(false);
            _fileSyncService = fileSyncService;
            // Init must run after _config and _fileSyncService are assigned, because it reads
            // both.
            Init();
        }

        IEnumerable<DriveInfo> IUsbSyncService.GetAvailableUsbSticks()
        {
            return GetAvailableUsbSticks();
        }

        /// <summary>
        /// Keeps no state of its own: the handler is stored on and read from the sync service.
        /// </summary>
        public System.Action<FileSyncStats>? OnProgressChanged
        {
            get => _fileSyncService.OnProgressChanged;
            set => _fileSyncService.OnProgressChanged = value;
        }

        public bool IsReady => _fileSyncService != null && _fileSyncService.IsReady;

        private void Init()
        {
            // A failure is only logged, so construction still finishes even if the directories
            // were not set.
            try
            {
                _fileSyncService.SetLocalDir(_config.DataDirectory);
                _fileSyncService.SetRemoteDir(_config.UsbDriveDirectory);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "Init failed");
            }
        }

        protected void Dispose(bool disposing)
        {
            if (!disposing) return;
            _fileSyncService.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public string GetUsbPath()
        {
            return _config.UsbDriveDirectory;
        }

        public string GetDataPath()
        {
            return _config.DataDirectory;
        }

        private IEnumerable<DriveInfo> GetAvailableUsbSticks()
        {
            // The query is lazy, so the drive list is read again each time the result is
            // enumerated.
            var drives = DriveInfo.GetDrives().Where(x =>
            {
                return x.DriveType == DriveType.Removable && x.IsReady;
            });
            return drives;
        }

        public bool SetUsbStick(DriveInfo drive)
        {
            
            if (!drive.RootDirectory.Exists)
            {
                _logger.Error("Usb Stick nicht gefunden");
                return false;
            }

            // For a root of "E:\", this gives "E:\Belrenex\LANNELIO\Data", because the root's
            // FullName already ends with a separator.
            string usbString = drive.RootDirectory.FullName + @"Belrenex" + Path.DirectorySeparatorChar + "LANNELIO" +
                               Path.DirectorySeparatorChar + "Data";
            if (!Directory.Exists(usbString))
            {
                try
                {
                    Directory.CreateDirectory(usbString);
                }
                catch (System.Exception ex)
                {
                    _logger.Error(ex, "Create directory failed");
                    // The exception is rethrown, so the configuration is left unchanged and the
                    // caller sees the failure.
                    throw;
                }   
            }

            _config.UsbDriveDirectory = usbString;
            _configurationDataService.SaveAsync(_config);
            // Runs Init again so the sync service uses the new remote directory.
            Init();
            return true;
        }

        public void Sync()
        {
            _fileSyncService.Sync();
        }

        public void SyncFromUsbDrive()
        {
            _fileSyncService.SyncRemoteToLocal();
        }

        public void SyncToUsbDrive()
        {
            _fileSyncService.SyncLocalToRemote();
        }
    }
}
