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
/// Main user control of the application.
/// </summary>
public partial class MainView : UserControl
{
    /// <summary>
    /// Created on template application, so it stays null until then and HandleUserNotification
    /// drops any notice that arrives earlier.
    /// </summary>
    private WindowNotificationManager? _notificationManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="MainView"/> class.
    /// </summary>
    public MainView()
    {
        InitializeComponent();
    }

    /// <inheritdoc/>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);

        // Notices are hosted on the top-level that contains this control. On Windows they sit 30
        // units below the top-right corner; elsewhere there is no offset.
        this._notificationManager = new WindowNotificationManager(TopLevel.GetTopLevel(this))
        {
            Position = NotificationPosition.TopRight,
            Margin = OperatingSystem.IsWindows() ? new Avalonia.Thickness(0, 30, 0, 0) : new Avalonia.Thickness(0),
        };

        // The messenger holds this view weakly, so registering does not keep the view alive. It
        // allows one handler per recipient and message type.
        WeakReferenceMessenger.Default.Register<UserNotificationMessage>(this, HandleUserNotification);

        //  Bind callbacks
        IMessageBox messageBox = NinjectKernel.GetStandardKernel().Get<IMessageBox>();

        // These are plain assignments, so they replace earlier callbacks. The service drives
        // whichever view applied its template last.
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
        // Callers may be on any thread. A call made on the UI thread runs at once, so it can take
        // effect before updates posted earlier from other threads.
        if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            SetOverlayProgressBarValueInternal(value);
            return;
        }

        // Post queues the update and returns without waiting. Posts are handled in the order they
        // were queued.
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
        // Collects whether any property changed, so at most one redraw is requested per call.
        bool invalidate = false;

        // Any negative value hides the bar, not only -1.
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

            // Changes of 0.00001 or less are ignored, for example 42.000001 after 42. A NaN value
            // also ends up here and never passes this test, so it is never written.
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
        // Compares strings by value, so repeating the same text causes no redraw.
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
        // Both overlay layers are always shown or hidden together.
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

        // Hiding clears the texts and resets Value so the next show starts blank. IsIndeterminate
        // and the bar's visibility are left as they were.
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
        // Notices that arrive while no manager exists are dropped.
        if (this._notificationManager == null)
        {
            return;
        }

        switch (message.Type)
        {
            // Confirmation and any type not listed below use the Info title.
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
