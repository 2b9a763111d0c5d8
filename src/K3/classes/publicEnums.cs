namespace K3.classes
{
    /// <summary>
    /// Named by HelperClassStreamHelper.19.cs only in `using static`; no member is used.
    /// </summary>
    public static class publicEnums
    {
    }
}
