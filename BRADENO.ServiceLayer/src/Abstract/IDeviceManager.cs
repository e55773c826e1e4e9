/*
 * Declares asynchronous, cancellable device discovery that yields DeviceProxy objects, delegates
 * for turn data and motor position with status, and structs for one turn of distances and one
 * timestamped counter sample.
 */
using SELDANOR.Bluetooth;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRADENO.ServiceLayer.Abstract
{

    public delegate void DisplayLaserCaliberDistances(DataTurn laserCaliberDataTurn);
    public delegate void DisplayMotorPositionAndStatus(double position, StatusFlag status);
    public delegate void CallbackTurn(DataTurn dataTurn);

    public interface IDeviceManager : IDisposable
    {
        Task<IEnumerable<DeviceProxy>> DiscoverDevicesAsync(CancellationToken cancellationToken);
    }

    public struct DataTurn
    {
        public DateTime StartTime;
        public DateTime EndTime;
        /// <summary>
        /// Public array field, so a copy of the struct still shares the same array.
        /// </summary>
        public double[] Distances;
    }

    public struct DataItem
    {
        public DateTime Time;
        public ushort AngleCounter;
        public ushort TurnCounter;
        public ushort LaserSensor;

    }

}
