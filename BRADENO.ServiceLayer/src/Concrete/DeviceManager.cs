/*
 * Discovers nearby Bluetooth devices by wrapping an injected Bluetooth manager and notification
 * service. Discovery first checks that a Bluetooth radio is available, and if not, warns and
 * returns an empty list. On Windows it passes a fixed set of discover options to the Bluetooth
 * manager for an LE scan. On Android it turns those options into a scan filter and asks the
 * platform for one device; other platforms get an empty list. Disposing releases the manager and
 * clears the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRADENO.ServiceLayer.Abstract;
using InTheHand.Bluetooth;
using NLog;
using LogManager = NLog.LogManager;
using SELDANOR.Bluetooth;

namespace BRADENO.ServiceLayer.Concrete
{
    public class DeviceManager: IDeviceManager
    {
        /// <summary>
        /// Not readonly so that Dispose can set it to null; any later call through it would then
        /// dereference null.
        /// </summary>
        private IBluetoothManager _bluetoothManager;
        private readonly INotificationService _notificationService;
        private readonly Logger _logger = LogManager.GetLogger("DeviceManager");

        public DeviceManager(IBluetoothManager bluetoothManager, INotificationService notificationService)
        {
            _bluetoothManager = bluetoothManager;
            _notificationService = notificationService;
        }
        #region Disposal
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// When disposing is false, the managed Bluetooth manager is left alone; the null check
        /// makes a second Dispose call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _bluetoothManager != null)
            {
                _bluetoothManager.Dispose();
                _bluetoothManager = null;
            }
        }
        #endregion

        private void CloseCommunication()
        {
            _bluetoothManager.CloseCommunication();
        }
        
        public async Task<IEnumerable<DeviceProxy>> DiscoverDevicesAsync(CancellationToken cancellationToken)
        {
             var available = await Bluetooth.GetAvailabilityAsync();

            // If there is no Bluetooth radio, notify and return empty list.
            if (!available)
            {
                _notificationService.Warning(SELDANOR.Bluetooth.Resources.Resources.NoBluetoothRadio);
                return new List<DeviceProxy>();
            }
            
            // These options are fixed: GATT connect on, no custom serial service filter, no
            // battery query. AllowedNamePrefixes is left at its default.
            var options = new DiscoverOptions
            {
                ConnectToGattServer = true,
                OnlyDevicesWithCustomSerialService= false,
                QueryBatteryService = false,
            };

            if (OperatingSystem.IsWindows())
            {
                // The Windows result comes straight from the manager, so the Android filter
                // building below does not apply here.
                return await _bluetoothManager.DiscoverLEDevicesAsync(options, cancellationToken);

              
            }
            
            if (OperatingSystem.IsAndroid())
            {

                 var scanFilter = new RequestDeviceOptions();

                 if (options.AllowedNamePrefixes != null)
                 {
                     foreach (var prefix in options.AllowedNamePrefixes)
                     {
                         scanFilter.Filters.Add(new BluetoothLEScanFilter{NamePrefix = prefix});
                     }
                 }

                 if (options.OnlyDevicesWithCustomSerialService)
                 {
                     scanFilter.Filters.Add(new BluetoothLEScanFilter
                     {
                         Services = {BluetoothUuid.FromGuid(CustomSerialBlutoothLEStream.GattServiceGuid)}
                     });
                 }

                 // With these options, ConnectToGattServer is already true, so this only matters
                 // if the fixed options change.
                 if (options.QueryBatteryService || options.QueryGenericAccessService)
                 {
                     options.ConnectToGattServer = true;
                 }

                 // With no name prefixes and the serial-service flag false, Filters stays empty,
                 // so AcceptAllDevices becomes true and any device may be chosen.
                 if (scanFilter.Filters.Any())
                 {
                     scanFilter.AcceptAllDevices = false;
                 }
                 else
                 {
                     scanFilter.AcceptAllDevices = true;
                 }


                 // A null result skips the proxy and falls through to the empty list.
                 var device = await Bluetooth.RequestDeviceAsync(scanFilter);

                 if (device != null)
                 {
                     // The device Id is used as the address, and the variant is always LE on this
                     // path.
                     var newDeviceProxy = new DeviceProxy
                     {
                         DeviceAddress = device.Id,
                         Variant = BluetoothVariants.LE,
                         DeviceName = device.Name
                     };

                     return new List<DeviceProxy>(){newDeviceProxy};

                    
                 }
            }
                    


            // Reached on Android when no device was returned, and on any platform other than
            // Windows or Android.
            return new List<DeviceProxy>();
        }

    }
}
