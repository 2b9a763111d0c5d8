namespace K3Daten
{
    /// <summary>
    /// The form of a course; the files use only its default.
    /// </summary>
    public enum KursFormen
    {
    }
}
