/*
 * Declares the version enumeration and a progress callback taking action, text and percent.
 */
using System;

namespace SINC
{
    public enum SincVersionen
    {
        Sincv1
    }

    public delegate bool WartenfensterCb(int aktion, String text, double prozent);

}
