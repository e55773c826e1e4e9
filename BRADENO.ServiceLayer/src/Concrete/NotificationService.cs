/*
 * Turns service calls into messages sent over IMessenger. These are progress-bar updates that
 * carry a ProgressBarStates value and a text, and user notifications of type Error, Information or
 * Warning. Whatever registers for these message types decides how they are shown.
 */
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;

namespace BRADENO.ServiceLayer.Concrete;

public class NotificationService : INotificationService
{
    /// <summary>
    /// Set only by the constructor that takes a messenger, and every method sends through it.
    /// </summary>
    private readonly IMessenger _messenger = null!;

    public NotificationService()
    {
    }

    public NotificationService(IMessenger messenger)
    {
        this._messenger = messenger;
    }

    /// <summary>
    /// withCancel selects the Progress state instead of Show; the message is passed on unchanged.
    /// </summary>
    public void ShowProgressInfo(string message, bool withCancel = false)
    {
        var progressBarState = ProgressBarStates.Show;
        if (withCancel)
        {
            progressBarState = ProgressBarStates.Progress;
        }

        _messenger.Send(new ProgressInformationMessage()
        {
            ProgressBarState = progressBarState, 
            ProgressMessage= message
        });
    }

    private void SendProgressInfo(string message, ProgressBarStates progressBarState)
    {
        _messenger.Send(new ProgressInformationMessage()
        {
            ProgressBarState = progressBarState,
            ProgressMessage = message
        });
    }

    /// <summary>
    /// The Hide variants differ only in the final state they send; when no message is given, an
    /// empty one is sent.
    /// </summary>
    public void HideProgressInfo(string message = "")
    {
        SendProgressInfo(message, ProgressBarStates.Hide);
    }

    public void HideProgressInfoOk(string message = "")
    {
        SendProgressInfo(message, ProgressBarStates.Ok);
    }

    public void HideProgressInfoFailed(string message = "")
    {
        SendProgressInfo(message, ProgressBarStates.Failed);
    }

    public void HideProgressInfoCanceled(string message = "")
    {
        SendProgressInfo(message, ProgressBarStates.Canceled);
    }

    public void HideProgressInfoTimeout(string message = "")
    {
        SendProgressInfo(message, ProgressBarStates.Timeout);
    }

    /// <summary>
    /// Sends the same Canceled state as HideProgressInfoCanceled.
    /// </summary>
    public void HideProgressInfoCancelled(string message = "")
    {
        SendProgressInfo(message, ProgressBarStates.Canceled);
    }

    /// <summary>
    /// The message is passed through as is, so braces in it are shown literally.
    /// </summary>
    public void Error(string message)
    {
        _messenger.Send(new UserNotificationMessage
        {
            Type = NotificationType.Error, Message = message
        });
    }

    /// <summary>
    /// Same as Error and Warning apart from the notification type.
    /// </summary>
    public void SendInfoMessage(string message)
    {
        _messenger.Send(new UserNotificationMessage
        {
            Type = NotificationType.Information, Message = message
        });
    }

    public void Warning(string message)
    {
        _messenger.Send(new UserNotificationMessage
        {
            Type = NotificationType.Warning, Message = message
        });
    }
}
