/*
 * Plain List of Sensor objects; Sensors adds all the behaviour.
 */
using System.Collections.Generic;

namespace BRADENO.BusinessObjects
  {
  public class SensorList : List<Sensor>
    {

    public SensorList() : base()
      {

      }

    }
  }
