namespace BRADENO.BusinessObjects.Enums
{
    /// <summary>
    /// Buttons of a message box; the first named is the Enter default.
    /// </summary>
    public enum DialogType { Notification, OkCancel, CancelOk, YesNo, YesNoCancel, NoYes }

    /// <summary>
    /// Affirmative for Ok or Yes, Negative for every other answer.
    /// </summary>
    public enum MessageDialogResult { Affirmative, Negative }
}
