/*
 * Declares setup of a laser caliper from a serial port, baud rate, scale factor and offset, with
 * optional simulation, plus start with a per-turn callback and stop, each returning a bool.
 */
using BRADENO.ServiceLayer.Concrete;

namespace BRADENO.ServiceLayer.Abstract;

public interface ILaserCaliberService
{
    bool Init(string comPort, int baudRate, double laserCaliberFactor, double laserCaliberOffset,
        bool simulation = false);

    bool Done();

    bool Start(CallbackTurn callbackTurn);

    bool Stop();
}
