using CommunityToolkit.Mvvm.Messaging;
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Primitives;
using BRADENO.BusinessObjects.Messages;
using BRADENO.Resources;
using BRADENO.BusinessObjects;
using Ninject;
using BRADENO.ServiceLayer.Abstract;
using Avalonia.Controls;
using System;
using Avalonia.Threading;

#pragma warning disable CS0618 // Type or member is obsolete

namespace BRADENO.App.Views;

/// <summary>
/// Main window of the application.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Stays null until the template is applied, and notices that arrive before then are dropped.
    /// </summary>
    private WindowNotificationManager? _notificationManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="MainWindow"/> class.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
    }

    /// <inheritdoc/>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);

        // The window itself hosts the notices. On Windows they sit 30 units below the top-right
        // corner; elsewhere there is no offset.
        this._notificationManager = new WindowNotificationManager(this)
        {
            Position = NotificationPosition.TopRight,
            Margin = OperatingSystem.IsWindows() ? new Avalonia.Thickness(0, 30, 0, 0) : new Avalonia.Thickness(0),
        };

        // The messenger keeps only a weak reference to this window and accepts one handler per
        // recipient and message type.
        WeakReferenceMessenger.Default.Register<UserNotificationMessage>(this, HandleUserNotification);

        //  Bind callbacks
        IMessageBox messageBox = NinjectKernel.GetStandardKernel().Get<IMessageBox>();

        // Assignment replaces any callbacks bound before, so the service drives the view whose
        // template was applied last.
        messageBox.SetOverlayVisible = SetOverlayVisible;
        messageBox.SetOverlayMessage = SetOverlayMessage;
        messageBox.SetOverlayTitle = SetOverlayTitle;
        messageBox.SetOverlayProgressBarValue = SetOverlayProgressBarValue;
    }

    #region User Message

    /// <summary>
    /// Sets the value of the overlay progress bar.
    /// </summary>
    /// <param name="value">The value to set.</param>
    /// <remarks>
    /// When value is 0, the progress bar is set to indeterminate.
    /// When value is -1, the progress bar is set to invisible.
    /// </remarks>
    private void SetOverlayProgressBarValue(double value)
    {
        // The service may call from any thread. UI-thread calls run at once and can take effect
        // before updates still queued from other threads.
        if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            SetOverlayProgressBarValueInternal(value);
            return;
        }

        // The caller does not wait. Queued updates run on the UI thread in the order they were
        // posted.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            SetOverlayProgressBarValueInternal(value);
        });
    }

    /// <summary>
    /// Sets the value of the overlay progress bar.
    /// </summary>
    /// <param name="value">The value to set.</param>
    /// <remarks>
    /// When value is 0, the progress bar is set to indeterminate.
    /// When value is -1, the progress bar is set to invisible.
    /// </remarks>
    private void SetOverlayProgressBarValueInternal(double value)
    {
        // Set when anything changes, so one redraw at most is requested.
        bool invalidate = false;

        // Every negative value hides the bar.
        if (value < 0)
        {
            //  Progress has fail or do not applicable.
            if (OverlayProgressBar.IsVisible)
            {
                OverlayProgressBar.IsVisible = false;
                invalidate = true;
            }
        }
        else if (value == 0)
        {
            //  Indeterminate state.
            if (!OverlayProgressBar.IsVisible)
            {
                OverlayProgressBar.IsVisible = true;
                invalidate = true;
            }

            if (!OverlayProgressBar.IsIndeterminate)
            {
                OverlayProgressBar.IsIndeterminate = true;
                invalidate = true;
            }
        }
        else
        {
            //  Known progress state.
            if (!OverlayProgressBar.IsVisible)
            {
                OverlayProgressBar.IsVisible = true;
                invalidate = true;
            }

            if (OverlayProgressBar.IsIndeterminate)
            {
                OverlayProgressBar.IsIndeterminate = false;
                invalidate = true;
            }

            // Differences of 0.00001 or less are skipped, for example 0.5 then 0.500001. NaN falls
            // through to this branch and fails this test, so it is never written.
            if (Math.Abs(OverlayProgressBar.Value - value) > 0.00001)
            {
                OverlayProgressBar.Value = value;
                invalidate = true;
            }
        }

        if (invalidate)
        {
            OverlayProgressBar.InvalidateVisual();
        }
    }

    /// <summary>
    /// Sets the title of the overlay.
    /// </summary>
    /// <param name="text">The title to set.</param>
    /// <remarks>
    /// Updates the UI thread if necessary.
    /// </remarks>
    private void SetOverlayTitle(string text)
    {
        if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            SetOverlayTitleInternal(text);
            return;
        }

        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            SetOverlayTitleInternal(text);
        });
    }

    /// <summary>
    /// Sets the title of the overlay.
    /// </summary>
    /// <param name="text">The title to set.</param>
    private void SetOverlayTitleInternal(string text)
    {
        // Identical text is not reassigned and causes no redraw.
        if (OverlayTitle.Text != text)
        {
            OverlayTitle.Text = text;
            OverlayTitle.InvalidateVisual();
        }
    }

    /// <summary>
    /// Sets the message of the overlay.
    /// </summary>
    /// <param name="text">The message to set.</param>
    /// <remarks>
    /// Updates the UI thread if necessary.
    /// </remarks>
    private void SetOverlayMessage(string text)
    {
        if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            SetOverlayMessageInternal(text);
            return;
        }

        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            SetOverlayMessageInternal(text);
        });
    }

    /// <summary>
    /// Sets the message of the overlay.
    /// </summary>
    /// <param name="text">The message to set.</param>
    private void SetOverlayMessageInternal(string text)
    {
        if (OverlayMessage.Text != text)
        {
            OverlayMessage.Text = text;
            OverlayMessage.InvalidateVisual();
        }
    }

    /// <summary>
    /// Sets the visibility of the overlay.
    /// </summary>
    /// <param name="visible">true to set the overlay visible; otherwise, false.</param>
    /// <remarks>
    /// Updates the UI thread if necessary.
    /// </remarks>
    private void SetOverlayVisible(bool visible)
    {
        if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            SetOverlayVisibleInternal(visible);
            return;
        }

        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            SetOverlayVisibleInternal(visible);
        });
    }

    /// <summary>
    /// Sets the visibility of the overlay.
    /// </summary>
    /// <param name="visible">true to set the overlay visible; otherwise, false.</param>
    private void SetOverlayVisibleInternal(bool visible)
    {
        // The two overlay layers always share one visibility.
        if (Overlay1.IsVisible != visible)
        {
            Overlay1.IsVisible = visible;
            Overlay1.InvalidateVisual();
        }

        if (Overlay2.IsVisible != visible)
        {
            Overlay2.IsVisible = visible;
            Overlay2.InvalidateVisual();
        }

        // Clearing on hide means the next show never displays the previous title, message or
        // value. This leaves IsIndeterminate and the bar's visibility unchanged.
        if (!visible)
        {
            OverlayTitle.Text = string.Empty;
            OverlayMessage.Text = string.Empty;
            OverlayProgressBar.Value = 0;
        }
    }

    /// <summary>
    /// Handles the user notification message.
    /// </summary>
    /// <param name="recipient">Recipient object.</param>
    /// <param name="message">Message object.</param>
    protected void HandleUserNotification(object recipient, UserNotificationMessage message)
    {
        // Services send notices from worker threads too; the notification manager needs the UI thread.
        if (!Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() => HandleUserNotification(recipient, message));
            return;
        }

        // Any notice arriving while no manager exists is dropped.
        if (this._notificationManager == null)
        {
            return;
        }

        switch (message.Type)
        {
            // Confirmation and unknown types share the Info title.
            case BRADENO.BusinessObjects.Messages.NotificationType.Confirmation:
            default:
                this._notificationManager.Show(new Notification(AppResources.Info, message.Message, Avalonia.Controls.Notifications.NotificationType.Information));

                break;
            case BRADENO.BusinessObjects.Messages.NotificationType.Warning:
                this._notificationManager.Show(new Notification(AppResources.Warning, message.Message, Avalonia.Controls.Notifications.NotificationType.Information));

                break;
            case BRADENO.BusinessObjects.Messages.NotificationType.Error:
                this._notificationManager.Show(new Notification(AppResources.Error, message.Message, Avalonia.Controls.Notifications.NotificationType.Information));

                break;
        }
    }
    #endregion
}

#pragma warning restore CS0618 // Type or member is obsolete
