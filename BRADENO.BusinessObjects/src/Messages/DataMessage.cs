using System;

namespace BRADENO.BusinessObjects.Messages
{
    /// <summary>
    /// What happened to a stored item; the observable collections switch on it.
    /// </summary>
    public enum DataManagerMessages { New, Changed, Deleted, Reset, Rollback }

    /// <summary>
    /// Sent by the data services after an item was stored or removed. ItemId is the item's own
    /// GlobalId; the subclasses name it and carry the ids of its parents.
    /// </summary>
    public class DataMessage
    {
        public DataManagerMessages Message { get; set; }

        public Guid ItemId { get; set; }
    }

    public class CompanyMessage : DataMessage
    {
        public Guid CompanyGlobalId { get => ItemId; set => ItemId = value; }
    }

    public class ProjectMessage : DataMessage
    {
        public Guid CompanyGlobalId { get; set; }

        public Guid ProjectGlobalId { get => ItemId; set => ItemId = value; }
    }

    public class MLevelMessage : DataMessage
    {
        public Guid CompanyGlobalId { get; set; }

        public Guid ProjectGlobalId { get; set; }

        public Guid MLevelGlobalId { get => ItemId; set => ItemId = value; }
    }

    public class MSeriesMessage : DataMessage
    {
        public Guid CompanyGlobalId { get; set; }

        public Guid ProjectGlobalId { get; set; }

        public Guid MLevelGlobalId { get; set; }

        public Guid MSeriesGlobalId { get => ItemId; set => ItemId = value; }
    }

    public class VertTunnelMessage : DataMessage
    {
        public Guid VertTunnelGlobalId { get => ItemId; set => ItemId = value; }
    }
}
