using SELDANOR.Drivers;

namespace TORSATRA.Logic
{
    /// <summary>
    /// Each variant's controller set is defined in ComPortTORSATRASimulation.ControllerInSondenvariante. A value
    /// without a case there falls to default, and then no controller is reported at all.
    /// </summary>
    public enum Sondenvariante
    {
        Basis = 0,
        BasisXYohneBII = 1,
        BasisXYmitBII = 2,
        BasisKompass = 3,
        BasisKal4Pkt = 4,
        BasisKal4PktKompass = 5,
        BasisKal4PktVideo = 6,
        BasisKal4PktVideoSeitblick = 7,
        BasisKal8Pkt = 8,
        BasisKal8PktKompass = 9,
        BasisKal8PktVideo = 10,
        BasisKal8PktVideoSeitblick = 11,
        Trivec = 12,
        BasisStreckenmesssonde = 13,
        BasisStreckenmesssondemitH1_100 = 14,
        BasisVideo = 15,
        BasisVideoSeitblick = 16,
        BasisT4Punkt = 17,
        BasisT4PunktKompass = 18,
        Videofuehrungssonde = 19,
        VideofuehrungssondeMitSeitblickadapter = 20,
        BasisEx = 21,
        BasisExXYVorlaeuferOhneB = 22,
        BasisExXYVorlaeuferMitB = 23,
        BasisExKompass = 24,
        BasisExVideo = 25,
        BasisExVideoMitSeitblickadapter = 26,
        BasisExT4Punkt = 27,
        BasisExT4PunktKompass = 28,
        VideofuehrungssondeEx = 29,
        VideofuehrungssondeExMitSeitblickadapter = 30
    }
}
