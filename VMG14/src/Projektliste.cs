/*
 * Holds project records and finds, fetches or removes them by exact match on PLName; both
 * MessprojektVorhanden and DeleteMessprojekt go through MessprojektIndex, so with duplicate names
 * only the first entry is returned or removed.
 */
using System.Collections.Generic;

namespace VMG14;

public class Projektliste : List<T_ProjektListeSatz>
{
    public Projektliste() : base()
    {
    }

   
    public int MessprojektIndex(string Messprojektname)
    {
        return this.FindIndex(item => item.PLName == Messprojektname);
    }

    public bool MessprojektVorhanden(string Messprojektname, out T_ProjektListeSatz PListe)
    {
        int J = MessprojektIndex(Messprojektname);
        // On a miss, PListe is set to the type's default value because an out parameter must be
        // assigned before returning.
        if (J == -1)
        {
            PListe = default(T_ProjektListeSatz);
            return false;
        }
        PListe = this[J];
        return true;
    }

    public bool DeleteMessprojekt(string Messprojektname)
    {
        int J = MessprojektIndex(Messprojektname);
        if (J == -1)
        {
            return false;
        }
        this.RemoveAt(J);
        return true;
    }
}
