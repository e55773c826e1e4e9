/*
 * Shows modal message and input dialogs through MsBox.Avalonia and forwards progress updates to an
 * overlay through assignable delegates. Each dialog method hands the work of building and showing
 * the box to the dispatcher's PostAsync and awaits what it returns. On a classic desktop lifetime
 * the box is shown modal to the main window; otherwise it is shown on its own. The progress
 * methods log each call and pass text and percentages to the SetOverlay delegates, so those
 * delegates must be assigned before any progress method runs.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using BRADENO.App.ViewModels;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using NLog;

namespace BRADENO.App;

public class MessageBox : IMessageBox
{
    private readonly IDispatcher _dispatcher;

    private readonly Logger _logger = LogManager.GetLogger("MessageBox");

    public MessageBox(
        IDispatcher dispatcher,
        MainViewModel mainViewModel)
    {
        _dispatcher = dispatcher;
    }

    public Task<MessageDialogResult> ShowDialogAsync(string message, NotificationType notificationType,
        DialogType dialogType)
    {
        // Uses an empty title and otherwise behaves like the full overload.
        return ShowDialogAsync("", message, notificationType, dialogType);
    }

    public async Task<MessageDialogResult> ShowDialogAsync(string title, string message,
        NotificationType notificationType, DialogType dialogType)
    {
        // The lambda returns the button the user clicked, and that result is mapped to a two-way
        // outcome below.
        var result = await _dispatcher.PostAsync(() =>
        {
            // These defaults are a single Ok button and no icon. The switches below overwrite
            // them, so any enum value they do not list keeps these defaults.
            var mybox = new MessageBoxStandardParams
            {
                ContentTitle = title,
                ContentMessage = message,
                Icon = Icon.None,
                ButtonDefinitions = ButtonEnum.Ok,
                EnterDefaultButton = ClickEnum.Default,
                ShowInCenter = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Topmost = true
            };
            // Information and Success both end up with no icon, so only Warning, Error and
            // Question show a symbol.
            switch (notificationType)
            {
                case NotificationType.Information:
                    mybox.Icon = Icon.None;
                    break;
                case NotificationType.Success:
                    mybox.Icon = Icon.None;
                    break;
                case NotificationType.Warning:
                    mybox.Icon = Icon.Warning;
                    break;
                case NotificationType.Error:
                    mybox.Icon = Icon.Error;
                    break;
                case NotificationType.Question:
                    mybox.Icon = Icon.Question;
                    break;
            }

            // OkCancel and CancelOk show the same buttons and differ only in what Enter and Esc
            // pick. For CancelOk, Enter triggers Cancel and Esc triggers the default button. YesNo
            // and NoYes differ in the same way.
            switch (dialogType)
            {
                case DialogType.Notification:
                    mybox.ButtonDefinitions = ButtonEnum.Ok;
                    mybox.EnterDefaultButton = ClickEnum.Default;
                    mybox.EscDefaultButton = ClickEnum.Default;
                    break;
                case DialogType.OkCancel:
                    mybox.ButtonDefinitions = ButtonEnum.OkCancel;
                    mybox.EnterDefaultButton = ClickEnum.Default;
                    mybox.EscDefaultButton = ClickEnum.Cancel;
                    break;
                case DialogType.CancelOk:
                    mybox.ButtonDefinitions = ButtonEnum.OkCancel;
                    mybox.EnterDefaultButton = ClickEnum.Cancel;
                    mybox.EscDefaultButton = ClickEnum.Default;
                    break;
                case DialogType.YesNo:
                    mybox.ButtonDefinitions = ButtonEnum.YesNo;
                    mybox.EnterDefaultButton = ClickEnum.Yes;
                    mybox.EscDefaultButton = ClickEnum.No;
                    break;
                case DialogType.YesNoCancel:
                    mybox.ButtonDefinitions = ButtonEnum.YesNoCancel;
                    mybox.EnterDefaultButton = ClickEnum.Yes;
                    mybox.EscDefaultButton = ClickEnum.Cancel;
                    break;
                case DialogType.NoYes:
                    mybox.ButtonDefinitions = ButtonEnum.YesNo;
                    mybox.EnterDefaultButton = ClickEnum.No;
                    mybox.EscDefaultButton = ClickEnum.Yes;
                    break;
            }

            var box = MessageBoxManager.GetMessageBoxStandard(mybox);
            // With a desktop lifetime, the dialog is shown modal to the main window. With any
            // other lifetime, it opens without an owner.
            if (Application.Current.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime classic)
            {
                var mainWindow = classic.MainWindow;
                return box.ShowWindowDialogAsync(mainWindow);
            }

            return box.ShowAsync();
        });

        // Only Ok and Yes count as Affirmative. Every other result, including Cancel and No,
        // becomes Negative.
        switch (result)
        {
            case ButtonResult.Ok:
            case ButtonResult.Yes:
                return MessageDialogResult.Affirmative;
            default:
                return MessageDialogResult.Negative;
        }
    }

    /// <summary>
    /// Shows a single-line input box with only an Ok button. InputValue is read after the dialog's
    /// task completes, so it holds whatever was typed when the box closed.
    /// </summary>
    public Task<string> ShowInputDialogAsync(string title, string message)
    {
        return _dispatcher.PostAsync(async () =>
        {
            var myBox = new MessageBoxStandardParams
            {
                ContentTitle = title,
                ContentMessage = message,
                Icon = Icon.Warning,
                ButtonDefinitions = ButtonEnum.Ok,
                EnterDefaultButton = ClickEnum.Default,
                ShowInCenter = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Topmost = true,
                InputParams = new InputParams { Multiline = false }
            };
            var box = MessageBoxManager.GetMessageBoxStandard(myBox);
            if (Application.Current.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime classic)
            {
                var mainWindow = classic.MainWindow;
                await box.ShowWindowDialogAsync(mainWindow);
            }
            else
            {
                await box.ShowAsync();
            }

            return box.InputValue;
        });
    }

    /// <summary>
    /// Sets the overlay's title and message and resets its bar to 0. isCancelable is only written
    /// to the log.
    /// </summary>
    public async Task ShowProgressDialogAsync(string title, string message, bool isCancelable)
    {
        _logger.Debug($"ShowProgressDialogAsync: {title} {message} {isCancelable}");
        SetOverlayTitle(title);
        SetOverlayMessage(message);
        SetOverlayProgressBarValue(0);
    }

    /// <summary>
    /// Replaces the overlay message only when resultMessage is non-empty, so null or empty keeps
    /// the last progress text.
    /// </summary>
    public async Task CloseProgressDialogAsync(string resultMessage, int waitTimeInSeconds)
    {
        _logger.Debug($"CloseProgressDialogAsync {resultMessage} {waitTimeInSeconds}s");
        if (!string.IsNullOrEmpty(resultMessage))
            SetOverlayMessage(resultMessage);

        // The wait is converted from seconds to milliseconds, so 3 gives a 3000 ms delay and 0
        // completes at once. A negative value such as -1 gives -1000 ms, which Task.Delay rejects
        // with an exception.
        await Task.Delay(waitTimeInSeconds * 1000);
    }

    public void SetProgressText(string text)
    {
        _logger.Debug("SetProgressText: " + text);
        SetOverlayMessage(text);
    }

    public void SetProgress(double percent)
    {
        _logger.Debug($"SetProgress: {percent}%");
        // The value is passed through unchanged, so the overlay receives whatever scale the caller
        // uses.
        SetOverlayProgressBarValue(percent);
    }

    public void SetCancelButton(bool isCancelable)
    {
        _logger.Debug($"SetCancelButton: {isCancelable}");
    }

    public bool ProgressIsCanceled()
    {
        _logger.Debug("ProgressIsCanceled");
        return true;
    }

    public void ResetCancelButton()
    {
        _logger.Debug("ResetCancelButton");
    }

    /// <summary>
    /// These delegates are called without a null check, so the owner of the overlay has to assign
    /// them before any progress method is used.
    /// </summary>
    public Action<bool> SetOverlayVisible { get; set; }
    public Action<string> SetOverlayMessage { get; set; }
    public Action<string> SetOverlayTitle { get; set; }
    public Action<double> SetOverlayProgressBarValue { get; set; }
}
