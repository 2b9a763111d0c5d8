namespace K3Daten
{
    /// <summary>
    /// Course states under the names the course lists filter by.
    /// </summary>
    public static class EnumKursStatus
    {
        /// <summary>
        /// Fully booked: the state in which a course of a pool that splits filled courses is split.
        /// </summary>
        public const buchungsStatus eSal = buchungsStatus.Ausgebucht;
        public const buchungsStatus eAbgesagt = buchungsStatus.abgesagt;
        public const buchungsStatus eArchiviert = buchungsStatus.Abgeschlossen;
    }
}
