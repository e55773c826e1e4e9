namespace BRADENO.BusinessObjects.Messages
{
    public enum NotificationType { Information, Success, Warning, Error, Question, Confirmation }

    /// <summary>
    /// A text shown to the user as a notification.
    /// </summary>
    public class UserNotificationMessage
    {
        public NotificationType Type { get; set; }

        public string Message { get; set; }
    }
}
