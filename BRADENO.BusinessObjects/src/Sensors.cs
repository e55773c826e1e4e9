/*
 * Keeps the configured sensors in step with the channel list, always matching by Sensortyp rather
 * than by object or channel number. UpdateSensors removes sensors whose type has no channel, adds
 * one sensor per new type, updates channel numbers and re-sorts by the enum's integer order.
 * CallbackMValues forwards measured-value records to the CallbackSensors delegate, indexed by each
 * channel's position in Messkanaele. Both Messkanaele and CallbackSensors must be assigned before
 * records arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SELDANOR.Drivers;

namespace BRADENO.BusinessObjects
  {
  public class Sensors : SensorList, IComparer<Sensor>
    {

    public CallbackSensors CallbackSensors;

    public int[] Messkanaele { get; set; }
    public int NumberMeasuredSensors {get;set;}

    public Sensors() : base()
      {
      }

    public string SensorsText()
      {
      // Names are joined with no separator, in current list order.
      string text = "";
      foreach (var sensor in this)
        text += sensor.Name();
      return text;
      }

    /// <summary>
    /// Checks both directions, so the two sides must contain the same set of types; counts and
    /// channel numbers are ignored. Two sensors of one type against one channel of that type gives
    /// true, and two empty inputs give true.
    /// </summary>
    public bool Equal(Kanalinfo[] kanalinfos)
      {
      foreach (var sensor in this)
        {
        bool found = false;
        foreach (var kanalinfo in kanalinfos)
          {
          if (Sensor.Sensorclasses.GetSensorclass(kanalinfo.Kategorie).Sensortyp == sensor.Sensortyp)
            {
            found = true;
            break;
            }
          }
        if (!found)
          return false;
        }

      foreach (var kanalinfo in kanalinfos)
        {
        bool found = false;
        foreach (var sensor in this)
          {
          if (Sensor.Sensorclasses.GetSensorclass(kanalinfo.Kategorie).Sensortyp == sensor.Sensortyp)
            {
            found = true;
            break;
            }
          }
        if (!found)
          return false;
        }

      return true;
      }

    public Sensor GetSensor(BusinessObjects.Sensortyp sensortyp)
      {
      // Returns the first sensor of that type, or null if none.
      return this.FirstOrDefault(sensor => sensortyp == sensor.Sensortyp);
      }

    public void UpdateSensors(Kanalinfo[] kanalinfos)
      {
      // Runs backwards so RemoveAt does not shift indices that are still to be checked.
      for (int i = this.Count - 1; i >= 0; i--)
        {
        bool found = false;
        foreach (var kanalinfo in kanalinfos)
          {
          if (Sensor.Sensorclasses.GetSensorclass(kanalinfo.Kategorie).Sensortyp == this[i].Sensortyp)
            {
            found = true;
            break;
            }
          }
        if (!found)
          RemoveAt(i); // Kanal ist nicht mehr vorhanden
        }

      // If two channels map to the same type, the first adds a sensor and the second only
      // overwrites its Messkanal, so the last channel wins.
      foreach (var kanalinfo in kanalinfos)
        {
        var sensor = this.GetSensor(Sensor.Sensorclasses.GetSensorclass(kanalinfo.Kategorie).Sensortyp);
        if (sensor == null)
          this.Add(new Sensor(kanalinfo));
        else
          sensor.Messkanal = kanalinfo.Messkanal;
        }
      // Sorting keeps the list in enum order after additions were appended at the end.
      this.SortSensors();
      }

    /// <summary>
    /// Orders by the enum's integer value; List.Sort is not stable, so sensors of equal type may
    /// swap places.
    /// </summary>
    public int Compare(Sensor x, Sensor y) {
      int _x = (int)x.Sensortyp;
      int _y = (int)y.Sensortyp;
      if (_x < _y)
        return -1;
      if (_x > _y)
        return 1;
      return 0;
      }

    public void SortSensors() {
      this.Sort(this);
      }

    /// <summary>
    /// An empty argument list returns true.
    /// </summary>
    public bool ContainsAll(params Sensortyp[] sensortypes) {
      foreach (var sensortyp in sensortypes)
        if (GetSensor(sensortyp) == null)
          return false;
      return true;
      }

    public bool CallbackMValues(MesswertRec messwertRec, bool mitMesswert)
      {
      // Die Messwerte kommen in Messkanalreihenfolge, auch wenn diese garnicht bei den Sensoren vergeben ist.
      int index = -1;
      // Linear search; the index passed on is the position in Messkanaele, not in this list, and
      // records for channels not listed are dropped.
      for (int i = 0; i < Messkanaele.Length; i++)
        if (messwertRec.Messkanal == Messkanaele[i])
          {
          index = i;
          break;
          }
      if (index >= 0)
        CallbackSensors(index, messwertRec);

      // Returns true whether or not a matching channel was found.
      return true;
      }

    public bool CallbackMessages(MeldungRec meldungRec)
      {
      // The record is ignored; the method always returns true.
      return true;
      }

    /// <summary>
    /// Matches by type, so a different object of the same type counts as present.
    /// </summary>
    public bool Exists(Sensor sensor)
      {
      bool found = false;
      foreach (var _sensor in this)
        if (_sensor.Sensortyp == sensor.Sensortyp)
          found = true;
      return found;
      }

    }
  }
