using SELDANOR.SerialCommunication;

namespace NMA09;

/// <summary>
/// Adapts IWaitBox to a single callback; each call passes a flag mask, a text and a percent, and
/// only the parts named by the mask are meant to apply.
/// </summary>
public class DriverWaitBox : IWaitBox
{
    private WartenfensterCb _wartenfensterCallback;
    public DriverWaitBox(WartenfensterCb wartenfensterCallback)
    {
        _wartenfensterCallback = wartenfensterCallback;
    }
    public void SetCancelButtonVisible(bool visible)
    {
        if (visible == true)
        {
           // 16 shows the cancel button, 32 hides it.
           _wartenfensterCallback(16, "", 0.0);
        }
        else
        {
            _wartenfensterCallback(32, "", 0.0);
        }
    }
    public void ResetCancelButton()
    {
        _wartenfensterCallback(128, "", 0.0);
    }
    
    public bool TestCancelButton()
    {
        // Same mask as ResetCancelButton, so testing and resetting are one call; its return value
        // is the cancel result.
        return _wartenfensterCallback(128, "", 0.0);
    }

    public void SetPercent(double percent)
    {
        _wartenfensterCallback(8, "", percent);
    }

    public void Show(string caption, string text, double percent, bool cancelButtonVisible)
    {
        // Caption is not passed; the cancel flag is 16 when cancelButtonVisible is set, else 32.
        _wartenfensterCallback(8 | (cancelButtonVisible ? 16 : 32) | 4 | 1, text, percent);
    }
   
    void IWaitBox.Show(string caption, string text, double percent)
    {
        _wartenfensterCallback(1 | 4 | 8, text, percent);
    }
    
    void IWaitBox.Show(string caption, string text)
    {
        _wartenfensterCallback(1 | 4, text, 0.0);
    }
    
    void IWaitBox.Show()
    {
        _wartenfensterCallback(1, "", 0.0);
    }
    
    public void SetText(string text)
    {
        _wartenfensterCallback(4, text, 0.0);
    }
    
    public void Hide()
    {
        _wartenfensterCallback(2, "", 0.0);
    }
}
