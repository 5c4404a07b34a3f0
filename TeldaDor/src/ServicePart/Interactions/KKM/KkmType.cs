namespace TeldaDor.ServicePart.Interactions.KKM
{
    /// <summary>
    /// Values of [kkm] type with a special meaning to the core.
    /// </summary>
    public static class KkmType
    {
        /// <summary>
        /// Only new-style extensions supply cheques: the old SDK and KkmManager are not started.
        /// </summary>
        public const int Interactor300 = 300;
    }
}
