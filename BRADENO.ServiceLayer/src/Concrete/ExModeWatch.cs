/*
 * Watches two pairs of probe readings, K values and E values, and stops the measurement through
 * MeasurementService when a reading is out of range or a pair drifts apart. After each stop,
 * dialogs let the user switch the probe back on or turn off ExMode on the driver service. State
 * starts at StartMeasurement after Initialize and moves to Measurement once all four readings have
 * passed, or when the user turns ExMode off. Each Check method stores its reading and then
 * re-evaluates the state. TimeoutCounter only counts while in Measurement. MeasurementService must
 * be set before any check can fail, because SwitchOff calls it directly.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using Ninject;
using BRADENO.BusinessObjects.Enums;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.BusinessObjects;

namespace BRADENO.ServiceLayer.Concrete
{
    public class ExModeWatch
    {
        /// <summary>
        /// Only StartMeasurement and Measurement are acted on here; Initialize, CheckForStateSwitch
        /// and CheckSwitchOn are what change it.
        /// </summary>
        public ExModeWatchState State;
        public IMeasurementService MeasurementService { get; set; }

        private int mTimeoutCounter;
        private const int mMaxTimeouts = 3;

        /// <summary>
        /// Writes are ignored outside Measurement, including a reset to 0. Writing 1 or 2 is just
        /// stored; writing 3 or more calls HandleTimeout on every such write.
        /// </summary>
        public int TimeoutCounter
        {
            get => mTimeoutCounter;
            set
            {
                if (State != ExModeWatchState.Measurement)
                {
                    return;
                }

                mTimeoutCounter = value;
                if (mTimeoutCounter >= mMaxTimeouts)
                {
                    HandleTimeout();
                }
            }
        }

        /// <summary>
        /// Runs unawaited from the setter. The counter goes back to 0 only if the user agrees to
        /// retry; after a refusal it stays at 3, so the next write to the setter triggers this
        /// again. The branch taken depends on State at the moment the user answers.
        /// </summary>
        private async void HandleTimeout()
        {
            SwitchOff();
            var message = Resources.UserNotifications.ProbeCommunicationFailed + " ";
            message += Resources.UserNotifications.SondeAbgeschaltet;
            message += Resources.UserNotifications.RetryProbeCommunication;
            if (await _messageBox.ShowDialogAsync(Resources.UserNotifications.ProbeCommunicationFailedHeader, message, NotificationType.Error, DialogType.YesNo) != MessageDialogResult.Affirmative)
            {
                return;
            }
            // Set on the field directly, which skips the setter's state check and its timeout
            // test.
            mTimeoutCounter = 0;
            switch (State)
            {
                case ExModeWatchState.StartMeasurement:
                    message = Resources.UserNotifications.SondeEinschalten;
                    if (await _messageBox.ShowDialogAsync(Resources.UserNotifications.StartMeasurement, message, NotificationType.Confirmation, DialogType.YesNo) != MessageDialogResult.Affirmative)
                    {
                        return;
                    }
                    SwitchOn();
                    break;
                case ExModeWatchState.Measurement:
                    // An empty message makes CheckSwitchOn show only the switch-on prompt.
                    CheckSwitchOn("");
                    break;
            }
        }
        /// <summary>
        /// Resolved from the kernel by field initializers, so these are fetched when each instance
        /// is created, not passed in.
        /// </summary>
        private readonly IMessageBox _messageBox = NinjectKernel.GetStandardKernel().Get<IMessageBox>();
        private readonly IDriverService _driverService = NinjectKernel.GetStandardKernel().Get<IDriverService>();

        /// <summary>
        /// Re-enables both drift checks and clears the four pass flags. lastKI, lastKII, lastEI and
        /// lastEII keep their old readings, so the first drift check after this compares against
        /// values from before the call.
        /// </summary>
        public void Initialize()
        {
            mCheckDeltaK = mCheckDeltaE = true;
            KIok = KIIok = EIok = EIIok = false;
            State = ExModeWatchState.StartMeasurement;
        }

        /// <summary>
        /// StartMeasurement moves to Measurement only when all four flags are true. Once in
        /// Measurement, failing flags do not move the state back.
        /// </summary>
        private void CheckForStateSwitch()
        {
            switch (State)
            {
                case ExModeWatchState.StartMeasurement:
                    if (KIok && KIIok && EIok && EIIok)
                        State = ExModeWatchState.Measurement;
                    break;
            }
        }

        /// <summary>
        /// Readings outside the inclusive range 1.5 to 3.0 fail CheckK. When a KII reading differs
        /// from the last KI by more than 0.2, the drift check fails.
        /// </summary>
        private const double minK = 1.5;
        private const double maxK = 3.0;
        private const double nominalK = 2.0;
        private const double maxDeltaK = 0.2;
        private bool KIok, KIIok;
        /// <summary>
        /// lastKI is stored even when the reading fails, so the next CheckKII still compares
        /// against it.
        /// </summary>
        public void CheckKI(double KI)
        {
            KIok = CheckK(KI);
            lastKI = KI;
            CheckForStateSwitch();
        }

        public async void CheckKII(double KII)
        {
            KIIok = CheckK(KII);
            // Drift is checked only if KII is in range, both stored readings have been set (they
            // start at -1) and the check has not been turned off. Example: lastKI 2.0 and KII 2.25
            // give a difference of 0.25, which is more than 0.2, so the probe is switched off.
            if (KIIok && lastKI > 0 && lastKII > 0 && mCheckDeltaK && Math.Abs(KII - lastKI) > maxDeltaK)
            {
                SwitchOff();
                var message = String.Format(Resources.UserNotifications.KellerdruckAbweichung, maxDeltaK);
                message += " " + Resources.UserNotifications.SondeAbgeschaltet;
                switch (State)
                {
                    case ExModeWatchState.StartMeasurement:
                        // Forcing the flag false keeps CheckForStateSwitch from leaving
                        // StartMeasurement with a drifting pair.
                        KIIok = false;
                        CheckSwitchOn(message);
                        break;
                    case ExModeWatchState.Measurement:
                        message += "\r\n\r\n" + Resources.UserNotifications.AbweichungIgnorieren;
                        // Answering yes turns off the K drift check until a later "no" here or
                        // Initialize. Either answer is followed by the plain switch-on prompt.
                        if (await _messageBox.ShowDialogAsync(message, NotificationType.Warning, DialogType.YesNo) == MessageDialogResult.Affirmative)
                        {
                            mCheckDeltaK = false;
                        }
                        else
                        {
                            mCheckDeltaK = true;
                        }
                        message = "";
                        CheckSwitchOn(message);
                        break;
                }
            }
            lastKII = KII;
            CheckForStateSwitch();
        }

        /// <summary>
        /// When the value is out of range, the probe is switched off and the dialog chain starts.
        /// CheckSwitchOn is async void, so false is returned before the user has answered.
        /// </summary>
        private bool CheckK(double K)
        {
            if (K < minK || K > maxK)
            {
                SwitchOff();
                var message = Resources.UserNotifications.KellerdruckUnzulaessig + " " + Resources.UserNotifications.SondeAbgeschaltet;
                switch (State)
                {
                    case ExModeWatchState.StartMeasurement:
                        message += "\r\n" + Resources.UserNotifications.OhneExBetrieb;
                        break;
                    case ExModeWatchState.Measurement:
                        message += "\r\n" + Resources.UserNotifications.DruckWiederherstellen;
                        break;
                }
                CheckSwitchOn(message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// E readings must lie in the inclusive range 0.8 to 1.2. EI and EII must not differ by
        /// more than 0.1.
        /// </summary>
        private const double minE = 0.8;
        private const double maxE = 1.2;
        private const double nominalE = 1.0;
        private const double maxDeltaE = 0.1;
        private bool EIok, EIIok;
        public void CheckEI(double EI)
        {
            EIok = CheckE(EI);
            lastEI = EI;
            CheckForStateSwitch();
        }

        public async void CheckEII(double EII)
        {
            EIIok = CheckE(EII);
            // Uses the same gating as the K pair. Example: lastEI 1.0 and EII 1.15 give a
            // difference of 0.15, which is more than 0.1, so the probe is switched off.
            if (EIIok && lastEI > 0 && lastEII > 0 && mCheckDeltaE && Math.Abs(EII - lastEI) > maxDeltaE)
            {
                SwitchOff();
                // Format runs on the joined text, so a placeholder in either resource string is
                // filled with 0.1.
                var message = String.Format(Resources.UserNotifications.ReferenzpannungenWeichenAb + " " + Resources.UserNotifications.SondeAbgeschaltet, maxDeltaE);
                switch (State)
                {
                    case ExModeWatchState.StartMeasurement:
                        EIIok = false;
                        CheckSwitchOn(message);
                        break;
                    case ExModeWatchState.Measurement:
                        message += "\r\n\r\n" + Resources.UserNotifications.AbweichungIgnorieren;
                        if (await _messageBox.ShowDialogAsync(message, NotificationType.Warning, DialogType.YesNo) == MessageDialogResult.Affirmative)
                        {
                            mCheckDeltaE = false;
                        }
                        else
                        {
                            mCheckDeltaE = true;
                        }
                        message = "";
                        CheckSwitchOn(message);
                        break;
                }
            }
            lastEII = EII;
            CheckForStateSwitch();
        }

        /// <summary>
        /// -1 means no reading yet; the drift checks require both stored values to be above zero.
        /// </summary>
        private double lastKI = -1, lastKII = -1;
        private bool mCheckDeltaK = true;

        private double lastEI = -1, lastEII = -1;
        private bool mCheckDeltaE = true;

        /// <summary>
        /// Works like CheckK, except that in Measurement no extra line is added before the
        /// switch-on prompt.
        /// </summary>
        private bool CheckE(double E)
        {
            if (E < minE || E > maxE)
            {
                SwitchOff();
                var message = Resources.UserNotifications.ReferenzpannungUnzulaessig + " " + Resources.UserNotifications.SondeAbgeschaltet;
                switch (State)
                {
                    case ExModeWatchState.StartMeasurement:
                        message += "\r\n" + Resources.UserNotifications.OhneExBetrieb;
                        break;
                    case ExModeWatchState.Measurement:
                        break;
                }
                CheckSwitchOn(message);
                return false;
            }
            return true;
        }

        private void SwitchOff()
        {
            MeasurementService.CloseMeasurement();
        }
        /// <summary>
        /// The restart result is ignored by every caller shown here.
        /// </summary>
        private bool SwitchOn()
        {
            return MeasurementService.RestartMeasurement();
        }

        /// <summary>
        /// In StartMeasurement, the user first decides whether to leave ExMode. Two yes answers set
        /// ExMode false, move to Measurement and restart the probe. A no to the first question sets
        /// ExMode true and leaves the probe off. A no to the second changes nothing and also leaves
        /// the probe off. In Measurement, one yes restarts the probe.
        /// </summary>
        private async void CheckSwitchOn(string message)
        {
            switch (State)
            {
                case ExModeWatchState.StartMeasurement:
                    message += "\r\n\r\n" + Resources.UserNotifications.ExBetriebAbschalten;
                    if (await _messageBox.ShowDialogAsync(message, NotificationType.Warning, DialogType.YesNo) ==
                        MessageDialogResult.Affirmative)
                    {
                        message = Resources.UserNotifications.ExBetriebWirklichAbschalten1 + "\r\n" +
                                  Resources.UserNotifications.ExBetriebWirklichAbschalten2;
                        if (await _messageBox.ShowDialogAsync(message, NotificationType.Warning, DialogType.YesNo) ==
                            MessageDialogResult.Affirmative)
                        {
                            _driverService.ExMode = false;
                            State = ExModeWatchState.Measurement;
                            SwitchOn();
                        }
                    }
                    else
                    {
                        _driverService.ExMode = true;
                    }
                    break;
                case ExModeWatchState.Measurement:
                    // The blank line goes in only when text comes before it, so an empty message
                    // shows just the prompt.
                    if (message != "")
                    {
                        message += "\r\n\r\n";
                    }

                    message += Resources.UserNotifications.SondeEinschalten;
                    if (await _messageBox.ShowDialogAsync(message, NotificationType.Warning, DialogType.YesNo) ==
                        MessageDialogResult.Affirmative)
                    {
                        SwitchOn();
                    }
                    break;
            }
        }
    }
}
