/*
 * Builds a fixed list of Sensorclass entries whose positions line up with the Sensortyp enum, so a
 * type maps to its class by plain indexing. The constructor adds 41 entries: 18 single ones, 8
 * calipers from a loop, then 15 more, in the enum's member order. The other two lookups scan the
 * list linearly, by logger category or by the XML name stored in series files, and return the
 * first match or null.
 */
using System.Collections.Generic;
using System.Linq;
using SELDANOR.Drivers;

namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// The table of all sensor classes, one per Sensortyp and in its order. NameXml is the key the
    /// series files store, Kategorie the logger category (Konstanten.KT*) a channel reports.
    /// The turnover signs are: horizontal 180°, horizontal 90° left, horizontal exchanged
    /// connections, vertical 180° step by step, vertical 180°.
    /// </summary>
    public class Sensorclasses : List<Sensorclass>
    {
        /// <summary>
        /// Order is the contract: inserting, removing or reordering an Add without the same change
        /// to Sensortyp makes GetSensorclass(Sensortyp) return the wrong class for every later
        /// type.
        /// </summary>
        public Sensorclasses()
        {
            // The inclination classes A to HII, and the position classes X and Y, carry -1 in all
            // five turnover signs, so their values change sign under each turnover; every other
            // class keeps +1.
            Add(new Sensorclass(Sensortyp.A, "A", "A", "Inclination A", Konstanten.KTA, 0, 1, 2, "mm/m", "mm/m", -1, -1, -1, -1, -1));
            Add(new Sensorclass(Sensortyp.B, "B", "B", "Inclination B", Konstanten.KTB, 0, 1, 2, "mm/m", "mm/m", -1, -1, -1, -1, -1));
            Add(new Sensorclass(Sensortyp.BII, "BII", "BII", "Inclination B II", Konstanten.KTBII, 0, 1, 2, "mm/m", "mm/m", -1, -1, -1, -1, -1));
            Add(new Sensorclass(Sensortyp.H, "H", "H", "Inclination H", Konstanten.KTH, 0, 1, 2, "mm/m", "mm/m", -1, -1, -1, -1, -1));
            Add(new Sensorclass(Sensortyp.HII, "HII", "HII", "Inclination H II", Konstanten.KTHII, 0, 1, 2, "mm/m", "mm/m", -1, -1, -1, -1, -1));
            Add(new Sensorclass(Sensortyp.T, "T", "T", "Temperature", Konstanten.KTT, 0, 1, 1, "°C", "°C", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.X, "X", "X", "Position X", Konstanten.KTX, 0, 1, 2, "mm", "mm", -1, -1, -1, -1, -1));
            Add(new Sensorclass(Sensortyp.Y, "Y", "Y", "Position Y", Konstanten.KTY, 0, 1, 2, "mm", "mm", -1, -1, -1, -1, -1));
            Add(new Sensorclass(Sensortyp.D, "D", "D", "Compass", Konstanten.KTD, 0, 1, 1, "°", "°", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.I, "I", "I", "Current", Konstanten.KTI, 0, 1, 2, "mA", "mA", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.E, "E", "E", "Energy", Konstanten.KTE, 0, 1, 2, "mV", "mV", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.L, "L", "L", "Length", Konstanten.KTL, 0, 1, 1, "µm", "µm", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.S, "S", "S", "Scale", Konstanten.KTS, 0, 1, 2, "mm", "mm", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.V, "V", "V", "Rotation", Konstanten.KTV, 0, 1, 1, "°", "°", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.T1, "T1", "T1", "T4 arm 1", Konstanten.KTT4Pkt_0, 0, 1, 2, "mm", "mm", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.T2, "T2", "T2", "T4 arm 2", Konstanten.KTT4Pkt_90, 0, 1, 2, "mm", "mm", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.T3, "T3", "T3", "T4 arm 3", Konstanten.KTT4Pkt_180, 0, 1, 2, "mm", "mm", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.T4, "T4", "T4", "T4 arm 4", Konstanten.KTT4Pkt_270, 0, 1, 2, "mm", "mm", 1, 1, 1, 1, 1));
            // The loop fills indexes 18 to 25. For i = 2 it adds Sensortyp.K1 + 2, which is K3 at
            // index 20, named "K3", labelled "Caliper 3", with category Konstanten.KTKaliber_1 +
            // 2, so the eight caliper categories are taken as consecutive values from KTKaliber_1.
            for (var i = 0; i < 8; i++)
            {
                Add(new Sensorclass(Sensortyp.K1 + i, $"K{i + 1}", $"K{i + 1}", $"Caliper {i + 1}", Konstanten.KTKaliber_1 + i, 0, 1, 2, "mm", "mm", 1, 1, 1, 1, 1));
            }
            // From here the indexes continue at 26 (KI) through 40 (mZ).
            Add(new Sensorclass(Sensortyp.KI, "KI", "KI", "Current I", Konstanten.KTKI, 0, 1, 2, "mA", "mA", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.KII, "KII", "KII", "Current II", Konstanten.KTKII, 0, 1, 2, "mA", "mA", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.EI, "EI", "EI", "Energy I", Konstanten.KTEI, 0, 1, 2, "mV", "mV", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.EII, "EII", "EII", "Energy II", Konstanten.KTEII, 0, 1, 2, "mV", "mV", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.Q, "Q", "Q", "Quality Q", Konstanten.KTQ, 0, 1, 1, "%", "%", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.U, "U", "U", "Voltage U", Konstanten.KTU, 0, 1, 1, "V", "V", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.Az, "Az", "Az", "Azimuth", Konstanten.KTAz, 0, 1, 1, "°", "°", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.El, "El", "El", "Elevation", Konstanten.KTEl, 0, 1, 1, "°", "°", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.Ro, "Ro", "Ro", "Roll", Konstanten.KTRo, 0, 1, 1, "°", "°", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.aX, "aX", "aX", "Acceleration X", Konstanten.KTaX, 0, 1, 1, "mm/m", "mm/m", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.aY, "aY", "aY", "Acceleration Y", Konstanten.KTaY, 0, 1, 1, "mm/m", "mm/m", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.aZ, "aZ", "aZ", "Acceleration Z", Konstanten.KTaZ, 0, 1, 1, "mm/m", "mm/m", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.mX, "mX", "mX", "Magnetic field X", Konstanten.KTmX, 0, 1, 1, "µT", "µT", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.mY, "mY", "mY", "Magnetic field Y", Konstanten.KTmY, 0, 1, 1, "µT", "µT", 1, 1, 1, 1, 1));
            Add(new Sensorclass(Sensortyp.mZ, "mZ", "mZ", "Magnetic field Z", Konstanten.KTmZ, 0, 1, 1, "µT", "µT", 1, 1, 1, 1, 1));
        }

        public Sensorclass GetSensorclass(Sensortyp sensortyp)
        {
            // Direct index, no search: Sensortyp.T (value 5) returns the sixth entry, the
            // temperature class; a value outside 0 to 40 makes the List indexer throw
            // ArgumentOutOfRangeException.
            return this[(int)sensortyp];
        }

        /// <summary>
        /// Null when no class has this logger category.
        /// </summary>
        public Sensorclass GetSensorclass(int kategorie)
        {
            // Linear scan; if two classes shared a category, the earlier one in the table would be
            // returned.
            return this.FirstOrDefault(sensorclass => sensorclass.Kategorie == kategorie);
        }

        /// <summary>
        /// Null when no class has this XML name.
        /// </summary>
        public Sensorclass GetSensorclass(string nameXml)
        {
            // Ordinal, case-sensitive comparison: "k1" finds nothing while "K1" returns the
            // caliper 1 class.
            return this.FirstOrDefault(sensorclass => sensorclass.NameXml == nameXml);
        }
    }
}
