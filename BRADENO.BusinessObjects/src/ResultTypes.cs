namespace BRADENO.BusinessObjects
{
    /// <summary>
    /// Outcome of a service call carried by Result and Result&lt;T&gt;.
    /// </summary>
    public enum ResultTypes
    {
        Success,
        Error,
        ErrorWithMessageOnly,
        InformationWithMessageOnly,
        DeviceError,
        ServerSideException,
        AppSideGeneralException
    }
}
