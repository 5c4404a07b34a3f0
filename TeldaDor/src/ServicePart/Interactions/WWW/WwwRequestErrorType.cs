namespace TeldaDor.ServicePart.Interactions.WWW
{
    /// <summary>
    /// Values of SyncRequestResult.Error; failures are the negative codes in BaseWwwRequest.
    /// </summary>
    public static class WwwRequestErrorType
    {
        public const int OK = 0;
    }
}
