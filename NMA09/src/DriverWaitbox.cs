/*
 * Adapts the IWaitBox interface onto a single wait-window callback, turning each method into one
 * call that passes Konstanten flags, a text and a percentage. Flags are OR-combined so that one
 * call can show the window and set its text and percent together. Arguments a call doesn't use are
 * sent as an empty string and 0.0, and no overload forwards its caption.
 */
using SELDANOR.Drivers;
using SELDANOR.SerialCommunication;

namespace NMA09;

public class DriverWaitBox : IWaitBox
{
    /// <summary>
    /// Assigned only in the constructor; every operation goes through this delegate.
    /// </summary>
    private WartenfensterCb _wartenfensterCallback;
    public DriverWaitBox(WartenfensterCb wartenfensterCallback)
    {
        _wartenfensterCallback = wartenfensterCallback;
    }
    public void SetCancelButtonVisible(bool visible)
    {
        if (visible == true)
        {
           // wfAbbruchSetzen shows the cancel button, wfAbbruchLoeschen hides it.
           _wartenfensterCallback(Konstanten.wfAbbruchSetzen, "", 0.0);
        }
        else
        {
            _wartenfensterCallback(Konstanten.wfAbbruchLoeschen, "", 0.0);
        }
    }
    public void ResetCancelButton()
    {
        // Sends the same test request as TestCancelButton and discards the returned value.
        _wartenfensterCallback(Konstanten.wfAbbruchTesten, "", 0.0);
    }
    
    public bool TestCancelButton()
    {
        // Returns the callback's answer to the test request unchanged.
        return _wartenfensterCallback(Konstanten.wfAbbruchTesten, "", 0.0);
    }

    public void SetPercent(double percent)
    {
        _wartenfensterCallback(Konstanten.wfProzentSetzen, "", percent);
    }

    public void Show(string caption, string text, double percent, bool cancelButtonVisible)
    {
        // Caption is not passed; the cancel flag is wfAbbruchSetzen when cancelButtonVisible is set,
        // else wfAbbruchLoeschen.
        _wartenfensterCallback(Konstanten.wfProzentSetzen | (cancelButtonVisible ? Konstanten.wfAbbruchSetzen : Konstanten.wfAbbruchLoeschen) | Konstanten.wfTextSetzen | Konstanten.wfAnzeigen, text, percent);
    }
   
    void IWaitBox.Show(string caption, string text, double percent)
    {
        // No cancel flag is sent, so unlike the four-argument Show this requests no change to the
        // cancel button.
        _wartenfensterCallback(Konstanten.wfAnzeigen | Konstanten.wfTextSetzen | Konstanten.wfProzentSetzen, text, percent);
    }
    
    void IWaitBox.Show(string caption, string text)
    {
        // Passes 0.0 without wfProzentSetzen, so no percent update is requested.
        _wartenfensterCallback(Konstanten.wfAnzeigen | Konstanten.wfTextSetzen, text, 0.0);
    }
    
    void IWaitBox.Show()
    {
        _wartenfensterCallback(Konstanten.wfAnzeigen, "", 0.0);
    }
    
    public void SetText(string text)
    {
        _wartenfensterCallback(Konstanten.wfTextSetzen, text, 0.0);
    }
    
    public void Hide()
    {
        // Only wfVerbergen is requested; no flag in this call uses the empty text or 0.0.
        _wartenfensterCallback(Konstanten.wfVerbergen, "", 0.0);
    }
}
