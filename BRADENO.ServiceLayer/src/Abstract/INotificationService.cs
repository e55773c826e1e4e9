/*
 * Declares info, warning and error messages, plus a progress indicator that is shown with an
 * optional cancel and hidden with an ok, failed, timeout or cancelled outcome, each taking an
 * optional message.
 */
namespace BRADENO.ServiceLayer.Abstract;

public interface INotificationService
{
    void SendInfoMessage(string message);
    void Warning(string message);
    void Error(string message);

    void ShowProgressInfo(string message, bool withCancel = false);
    void HideProgressInfo(string message = "");
    void HideProgressInfoOk(string message = "");
    void HideProgressInfoFailed(string message = "");
    void HideProgressInfoTimeout(string message = "");
    void HideProgressInfoCancelled(string message = "");
}
