/*
 * Supplies driver names as compile-time string constants, several of which have a companion whose
 * value ends in "Simulation".
 */
namespace BRADENO.BusinessObjects
{
    public class DriverNames
    {
        public const string NMA9 = "NMA9";
        /// <summary>
        /// VMG11 and VMG14 share the single VMGSimulation companion rather than each having its
        /// own.
        /// </summary>
        public const string VMG11 = "VMG11";
        public const string VMG14 = "VMG14";
        public const string VMGSimulation = "VMGSimulation";
        public const string TORSATRA = "TORSATRA";
        public const string TORSATRASimulation = "TORSATRASimulation";
        /// <summary>
        /// The values use a hyphen where the identifiers use an underscore, so match on the value,
        /// not the identifier's spelling.
        /// </summary>
        public const string GALRALIO_HPG = "GALRALIO-HPG";
        public const string GALRALIO_HPGSimulation = "GALRALIO-HPGSimulation";
        public const string NMG_D_K2 = "NMG-D-K2";
        public const string NMG_D_K2Simulation = "NMG-D-K2Simulation";
        public const string SINC = "SINC";
        public const string SINCSimulation = "SINCSimulation";
    }
}
