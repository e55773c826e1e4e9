/*
 * Callback writing one sensor type's value to an out parameter and returning a bool.
 */
using BRADENO.BusinessObjects;

namespace BRADENO.ServiceLayer.Concrete;

public delegate bool GetMeasuredValue(Sensortyp sensortyp, out double value);
