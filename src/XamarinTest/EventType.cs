namespace XamarinTest
{
    /// <summary>
    /// Event codes the views look for in a layer's AssoCodes.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// A disablement (Codes.absch).
        /// </summary>
        Abschaltung = (int)ZenteRen.Codes.absch
    }
}
