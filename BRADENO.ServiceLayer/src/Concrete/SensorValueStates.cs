/*
 * Three states with explicit codes 0x00 to 0x02: Ok, Uncertain, NotMonitored.
 */
namespace BRADENO.ServiceLayer.Concrete;

public enum SensorValueStates
{
    Ok = 0x00,
    Uncertain = 0x01,
    NotMonitored = 0x02
}
