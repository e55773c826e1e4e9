namespace SINC
{
    /// <summary>
    /// Forwards wait-box requests to the host callback as a bit-flag code plus text and percent.
    /// Single operations use one flag, and the Show overloads add flags together.
    /// </summary>
    public class DriverWaitBox : SELDANOR.SerialCommunication.IWaitBox
    {
    private WartenfensterCb _wartenfensterCallback;
    public DriverWaitBox(WartenfensterCb wartenfensterCallback) { _wartenfensterCallback = wartenfensterCallback; }
        public void SetCancelButtonVisible(bool visible)
        {
            if (visible) { _wartenfensterCallback.Invoke(16, "", 0.0); }
            else { _wartenfensterCallback.Invoke(32, "", 0.0); }
        }
        public void ResetCancelButton()
        {
            _wartenfensterCallback.Invoke(128, "", 0.0);
        }
        /// <summary>
        /// Uses the same code as ResetCancelButton. Only here is the callback's bool result
        /// returned.
        /// </summary>
        public bool TestCancelButton()
        {
            return _wartenfensterCallback.Invoke(128, "", 0.0);
        }
        public void SetPercent(double percent)
        {
            _wartenfensterCallback.Invoke(8, "", percent);
        }
        public void Show(string caption, string text, double percent, bool cancelButtonVisible)
        {
            // Sums flag 16 (or 32 when cancelButtonVisible is false), 8, 4 and 1. caption is not passed on.
            _wartenfensterCallback.Invoke((cancelButtonVisible ? 16 : 32) + 8 + 4 + 1, text, percent);
        }
        void SELDANOR.SerialCommunication.IWaitBox.Show(string caption, string text, double percent)
        {
            _wartenfensterCallback.Invoke(8 + 4 + 1, text, percent);
        }
        void SELDANOR.SerialCommunication.IWaitBox.Show(string caption, string text)
        {
            // Without a percent argument, 0.0 is sent and flag 8 is left out.
            _wartenfensterCallback.Invoke(4 + 1, text, 0.0);
        }
        void SELDANOR.SerialCommunication.IWaitBox.Show()
        {
            _wartenfensterCallback.Invoke(1, "", 0.0);
        }
        public void SetText(string text)
        {
            _wartenfensterCallback.Invoke(4, text, 0.0);
        }
        public void Hide()
        {
            _wartenfensterCallback.Invoke(2, "", 0.0);
        }
    }
}
