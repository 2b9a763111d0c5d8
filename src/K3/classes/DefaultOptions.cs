namespace K3.classes
{
    /// <summary>
    /// Named by HelperClassStreamHelper.LanguageCourseGroupsCMS.cs only in `using static`; no member is used.
    /// </summary>
    public static class DefaultOptions
    {
    }
}
