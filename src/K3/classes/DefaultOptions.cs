namespace K3.classes
{
    /// <summary>
    /// Named by HelperClassStreamHelper.14.cs only in `using static`; no member is used.
    /// </summary>
    public static class DefaultOptions
    {
    }
}
