namespace K3.classes
{
    /// <summary>
    /// The type of centralTempDataStore.accountingClassesPublic; no member is used.
    /// </summary>
    public class AccountingClasses
    {
    }
}
