/*
 * Keeps ControllerInfo objects in an ArrayList and forwards lookups and request changes to them.
 * Every element is cast to ControllerInfo, so any other element type throws InvalidCastException.
 */
using System.Collections;
using TORSATRA.Logic;

namespace TORSATRA.Logic;

public class ControllerInfos : ArrayList
{
    public bool Enthalten(ControllerTyp Controller)
    {
        for (int i = 0; i < Count; i++)
        {
            if (((ControllerInfo)this[i]).Controller == Controller)
            {
                return true;
            }
        }

        return false;
    }

    public void DeleteRequests()
    {
        for (int i = 0; i < Count; i++)
        {
            ((ControllerInfo)this[i]).DeleteRequests();
        }
    }

    //  False: Kanal für diese Messkanal nicht enthalten 
    public bool Request(int Messkanal)
    {
        for (int i = 0; i < Count; i++)
        {
            // Stops at the first controller that accepts the channel; later controllers are not
            // asked.
            if (((ControllerInfo)this[i]).Request(Messkanal))
            {
                return true;
            }
        }

        return false;
    }
}
