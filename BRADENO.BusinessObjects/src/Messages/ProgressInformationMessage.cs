namespace BRADENO.BusinessObjects.Messages
{
    /// <summary>
    /// Show and Progress open the progress dialog with the message; the others close it.
    /// </summary>
    public enum ProgressBarStates { Show, Progress, Hide, Ok, Failed, Canceled, Timeout }

    public class ProgressInformationMessage
    {
        public ProgressBarStates ProgressBarState { get; set; }

        public string ProgressMessage { get; set; }

        /// <summary>
        /// 0 to 100; only values above 0 are shown.
        /// </summary>
        public double Percent { get; set; }
    }
}
