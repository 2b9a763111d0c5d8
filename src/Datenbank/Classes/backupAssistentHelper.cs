namespace Datenbank.Classes
{
    /// <summary>
    /// Named by HelperClassStreamHelper.RabattkartenAndAddressChecks.cs only in `using static`; no member is used.
    /// </summary>
    public static class backupAssistentHelper
    {
    }
}
