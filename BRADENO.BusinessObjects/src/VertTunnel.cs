using System;
using BRADENO.BusinessObjects.Abstract;
using DALTEDOR.Sync.Abstract;

namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// A vertical tunnel (HK vertical): two measuring points of a project measured as a pair, with
    /// the OPC UA endpoint its results are exported to.
    /// </summary>
    public class VertTunnel : BaseSyncableObject, ILannelioObject
    {
        public override string ToString()
        {
            return $"VertTunnel {GlobalId}";
        }

        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string OpcUaEndpoint { get; set; } = string.Empty;

        public Guid ProjectGlobalId { get; set; }

        public Guid MLevel1GlobalId { get; set; }

        public Guid MLevel2GlobalId { get; set; }

        /// <summary>
        /// Tunnel diameter in mm.
        /// </summary>
        public double Diameter { get; set; }

        public DateTime LastExportedMSeriesDate { get; set; }

        public VertTunnel()
        {
        }

        public VertTunnel(Guid globalId, Guid projectGlobalId)
        {
            GlobalId = globalId;
            ProjectGlobalId = projectGlobalId;
        }
    }
}
