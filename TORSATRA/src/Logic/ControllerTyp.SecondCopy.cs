/*
 * Numbers the controller types that RequestInfo and ControllerInSondenvariante switch on; the
 * values are not in declaration order and skip 11.
 */
using SELDANOR.Drivers;

namespace TORSATRA.Logic
{
    public enum ControllerTyp
    {
        Basis = 0, 
        XYVorlaeufer = 1, 
        Kompass = 2, 
        Streckenmesssonde = 10, 
        Temperatursonde = 5, 
        Kaliber8PktExt = 6, 
        Kaliber4Pkt = 7, 
        Gleitdeformeter = 8, 
        NichtUnterstuetzt9 = 9, 
        BasisEx1 = 3,
        BasisEx2 = 4,
        Leer12 = 12,
        Leer13 = 13,
        Leer14 = 14,
        Video = 15
    }
}
