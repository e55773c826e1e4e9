/*
 * Adapts the serial communication IWaitBox interface to a WartenfensterCb callback, so that a
 * driver's progress and cancel requests reach the wait window that the callback controls. Each
 * method makes one callback call with Konstanten flags, a text and a percentage. Only
 * TestCancelButton passes the callback's bool result back.
 */
using SELDANOR.Drivers;

namespace SINC
{
    public class DriverWaitBox : SELDANOR.SerialCommunication.IWaitBox
    {
    private WartenfensterCb _wartenfensterCallback;
    public DriverWaitBox(WartenfensterCb wartenfensterCallback) { _wartenfensterCallback = wartenfensterCallback; }
        public void SetCancelButtonVisible(bool visible)
        {
            // Each visibility state maps to its own flag, wfAbbruchSetzen or wfAbbruchLoeschen,
            // and the callback's result is ignored.
            if (visible) { _wartenfensterCallback.Invoke(Konstanten.wfAbbruchSetzen, "", 0.0); }
            else { _wartenfensterCallback.Invoke(Konstanten.wfAbbruchLoeschen, "", 0.0); }
        }
        /// <summary>
        /// Sends the same test request as TestCancelButton and discards the answer.
        /// </summary>
        public void ResetCancelButton()
        {
            _wartenfensterCallback.Invoke(Konstanten.wfAbbruchTesten, "", 0.0);
        }
        public bool TestCancelButton()
        {
            return _wartenfensterCallback.Invoke(Konstanten.wfAbbruchTesten, "", 0.0);
        }
        public void SetPercent(double percent)
        {
            _wartenfensterCallback.Invoke(Konstanten.wfProzentSetzen, "", percent);
        }
        public void Show(string caption, string text, double percent, bool cancelButtonVisible)
        {
            // Sums wfAbbruchSetzen (or wfAbbruchLoeschen when cancelButtonVisible is false),
            // wfProzentSetzen, wfTextSetzen and wfAnzeigen. caption is not passed on.
            _wartenfensterCallback.Invoke((cancelButtonVisible ? Konstanten.wfAbbruchSetzen : Konstanten.wfAbbruchLoeschen) + Konstanten.wfProzentSetzen + Konstanten.wfTextSetzen + Konstanten.wfAnzeigen, text, percent);
        }
        /// <summary>
        /// Explicit interface versions serve callers that hold an IWaitBox. They drop caption like
        /// the public Show and send neither cancel flag.
        /// </summary>
        void SELDANOR.SerialCommunication.IWaitBox.Show(string caption, string text, double percent)
        {
            _wartenfensterCallback.Invoke(Konstanten.wfProzentSetzen + Konstanten.wfTextSetzen + Konstanten.wfAnzeigen, text, percent);
        }
        void SELDANOR.SerialCommunication.IWaitBox.Show(string caption, string text)
        {
            // Without a percent argument, 0.0 is sent and flag wfProzentSetzen is left out.
            _wartenfensterCallback.Invoke(Konstanten.wfTextSetzen + Konstanten.wfAnzeigen, text, 0.0);
        }
        void SELDANOR.SerialCommunication.IWaitBox.Show()
        {
            _wartenfensterCallback.Invoke(Konstanten.wfAnzeigen, "", 0.0);
        }
        public void SetText(string text)
        {
            _wartenfensterCallback.Invoke(Konstanten.wfTextSetzen, text, 0.0);
        }
        public void Hide()
        {
            _wartenfensterCallback.Invoke(Konstanten.wfVerbergen, "", 0.0);
        }
    }
}
