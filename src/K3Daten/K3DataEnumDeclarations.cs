namespace K3Daten
{
    /// <summary>
    /// Named by the files only in `using static`.
    /// </summary>
    public static class K3DataEnumDeclarations
    {
    }
}
