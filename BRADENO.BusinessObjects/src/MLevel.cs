//------------------------------------------------------------------------------
//
// Klasse: Fachklasse Messstelle
//
// Beschreibung: Fachklasse Messstelle mit allen Fachregeln
//
//------------------------------------------------------------------------------

using BRADENO.BusinessObjects.Abstract;
using SELDANOR.Drivers;
using DALTEDOR.Sync.Abstract;
using System;

namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// A syncable object that also meets the named-object contract; GlobalId is inherited from the
    /// base class, since only Name and Description are declared here.
    /// </summary>
    public class MLevel : BaseSyncableObject, ILannelioObject
    {
        public override string ToString()
        {
            return $"MLevel {GlobalId}";
        }

        #region Members

        /// <summary>
        /// String members default to empty rather than null, so new instances need no null checks.
        /// </summary>
        public string Rfid { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public Orientierung Orientation { get; set; } = Orientierung.VertikalOderHorizontal;

        public double NominalBoreDiameter { get; set; }

        public double CalibrationDiameter { get; set; }

        [Obsolete("Muss nicht mehr gespeichert werden. Letzte Messung wird dynamisch ermittelt")]
        public MSeries LastMSeries { get; set; }

        public string Praefix { get; set; } = string.Empty;

        /// <summary>
        /// InstallationDate and both diameters keep their type defaults, DateTime.MinValue and 0,
        /// until set.
        /// </summary>
        public DateTime InstallationDate { get; set; }

        // foreign key to Company
        public Guid CompanyGlobalId { get; set; }

        // foreign key to Project
        public Guid ProjectGlobalId { get; set; }

        public string UserDefined1 { get; set; } = string.Empty;

        public string UserDefined2 { get; set; } = string.Empty;

        public string UserDefined3 { get; set; } = string.Empty;
        #endregion

        /// <summary>
        /// Leaves CompanyGlobalId and ProjectGlobalId as Guid.Empty.
        /// </summary>
        public MLevel()
        {
        }

        /// <summary>
        /// Arguments go company, project, then this level's own id; swapping them still compiles
        /// because all three are Guid.
        /// </summary>
        public MLevel(Guid companyGlobalId, Guid projectGlobalId, Guid mLevelGlobalId)
        {
            CompanyGlobalId = companyGlobalId;
            ProjectGlobalId = projectGlobalId;
            GlobalId = mLevelGlobalId;
        }
    }
}
