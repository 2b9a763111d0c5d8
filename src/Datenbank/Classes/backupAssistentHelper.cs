namespace Datenbank.Classes
{
    /// <summary>
    /// Named by HelperClassStreamHelper.10.cs only in `using static`; no member is used.
    /// </summary>
    public static class backupAssistentHelper
    {
    }
}
