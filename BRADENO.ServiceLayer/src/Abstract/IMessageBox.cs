/*
 * Declares UI dialogs: message dialogs returning a MessageDialogResult, an input dialog returning
 * text, a progress dialog with text, percent and cancel control, and an overlay driven by
 * delegates.
 */
using System;
using System.Threading.Tasks;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;

namespace BRADENO.ServiceLayer.Abstract;

public interface IMessageBox
{
    Task<MessageDialogResult> ShowDialogAsync(string message, NotificationType notificationType, DialogType dialogType);
    Task<MessageDialogResult> ShowDialogAsync(string title, string message, NotificationType notificationType, DialogType dialogType);
    Task<string> ShowInputDialogAsync(string title, string message);

    // Progress Dialog
    Task ShowProgressDialogAsync(string title, string message, bool isCancelable);
    Task CloseProgressDialogAsync(string resultMessage, int waitTimeInSeconds);
    void SetProgressText(string text);
    void SetProgress(double percent);
    void SetCancelButton(bool isCancelable);
    /// <summary>
    /// Returns a bool, so long-running work must poll it to notice cancellation.
    /// </summary>
    bool ProgressIsCanceled();
    void ResetCancelButton();

    /// <summary>
    /// These overlay members are delegate properties that the UI side assigns. They stay null until
    /// assigned, so invoking one beforehand throws.
    /// </summary>
    Action<bool> SetOverlayVisible { set; get; }
    Action<string> SetOverlayMessage { set; get; }
    Action<string> SetOverlayTitle { set; get; }
    Action<double> SetOverlayProgressBarValue { set; get; }
}
