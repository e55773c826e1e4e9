/*
 * Keys the SyncKnowledges dictionary. The values are fixed at 0 and 10, with a gap between them.
 */
namespace DALTEDOR.Sync
{
    public enum KnowledgeTypes
    {
        Projects = 0,

        InclinometerData = 10
    }
}
