/*
 * Enums shared by the protocol code: which side a GlBusProtocole plays, device family codes, and
 * the four telegram kinds.
 */
namespace PribeVia
{
    public enum CommMode
    {
        MasterToSlave = 0,
        SlaveToMaster = 1
    }

    public enum Family
    {
        None = 0,
        SyncLog = 1,

        MccMultiplexer = 2,
        Nma09 = 3,
        Mcc = 4,
        Ukr = 5,

        MsdSonde = 6,
        MsdAnzeigegeraet = 7,


        KULLogger = 8,
        KULLightLogger = 17,

        KULLoggerLte = 40,
        KULLightLoggerLte = 41,
    }

    /// <summary>
    /// Short kinds carry no length or data; the direction decides which side's Wait accepts a
    /// frame.
    /// </summary>
    public enum GlBusFrameTyp
    {
        KurztelegrammMasterToSlave = 0,
        LangtelegrammMasterToSlave = 1,
        KurztelegrammSlaveToMaster = 2,
        LangtelegrammSlaveToMaster = 3
    }
}
