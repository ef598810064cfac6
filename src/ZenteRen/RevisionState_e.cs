namespace ZenteRen
{
    /// <summary>
    /// Maintenance state the box sends in isNewEventAndPresentCheck.revisionState.revisionState.
    /// </summary>
    public enum RevisionState_e
    {
        Activ = 1
    }
}
