/*
 * Holds five mutable counters that each start at zero; TotalFiles is a separate counter and is not
 * computed from the other four.
 */
namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// Statistiken über Dateisynchronisationsvorgänge
    /// </summary>
    public class FileSyncStats
    {
        public int NewFiles { get; set; } = 0;
        public int UpdatedFiles { get; set; } = 0;
        public int SkippedFiles { get; set; } = 0;
        public int Errors { get; set; } = 0;
        public int TotalFiles { get; set; } = 0;
    }
}
