/*
 * Bus addresses of the controller kinds, sent in hex after "#"; for example, Video (0x0F) gives
 * the info request "#F?\r".
 */
namespace TORSATRA.Logic
{
    public enum ControllerTyp
    {
        Basis                = 0X00,
        XYVorlaeufer         = 0X01,
        Kompass              = 0X02,
        Gleitdeformeter      = 0X08,
        Temperatursonde      = 0X05,
        Kaliber4Pkt          = 0X07,
        Kaliber8PktExt       = 0X06,
        Streckenmesssonde    = 0X0A,
        BasisEx1             = 0X03,     // nur 2nd Channel
        BasisEx2             = 0X04,     // Versorgung Addon1
        /// <summary>
        /// RequestInfos never probes 0x09 or 0x0C to 0x0E.
        /// </summary>
        NichtUnterstuetzt9   = 0X09,
        Leer12               = 0X0C,
        Leer13               = 0X0D,
        Leer14               = 0X0E,
        Video                = 0x0F
    }

}
