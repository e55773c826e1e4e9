using BRADENO.BusinessObjects.Enums;

namespace BRADENO.BusinessObjects.Messages
{
    /// <summary>
    /// State of the connected probe; the driver service fills it from its own properties of the
    /// same names.
    /// </summary>
    public class DeviceInfoMessage
    {
        public string Channels { get; set; }

        public bool ExMode { get; set; }

        public bool IsExProbe { get; set; }

        public bool IsT4Probe { get; set; }

        public bool IsKAL4Probe { get; set; }

        public bool IsKAL8Probe { get; set; }

        public T4SensorsStates T4SensorsState { get; set; }
    }
}
