/*
 * Declares the contract for a wait box: show or hide it, update its text and percent, and show,
 * reset and poll a cancel button. The caption can only be set through a Show overload.
 */
using System;

namespace SELDANOR.SerialCommunication
{
    /// <summary>
    /// Interface which must be implemented by all wait box
    /// implementations
    /// </summary>
    public interface IWaitBox
    {
        #region Public Methods

        void Show();

        void Show(String Caption, String Text);

        void Show(String Caption, String Text, double Percent);

        void Show(String Caption, String Text, double Percent, bool CancelButtonVisible);

        void Hide();

        void SetText(String Text);

        void SetPercent(double Percent);

        void SetCancelButtonVisible(bool Visible);

        void ResetCancelButton();

        /// <summary>
        /// Callers poll this to learn whether cancel was pressed.
        /// </summary>
        bool TestCancelButton();
        #endregion
    }
}
