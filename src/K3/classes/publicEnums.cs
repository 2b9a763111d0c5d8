namespace K3.classes
{
    /// <summary>
    /// Named by HelperClassStreamHelper.LanguageMembershipsParticipants.cs only in `using static`; no member is used.
    /// </summary>
    public static class publicEnums
    {
    }
}
