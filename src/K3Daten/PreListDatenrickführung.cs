namespace K3Daten
{
    /// <summary>
    /// Feeds changed bookings back into the lists that centralTempDataStore keeps loaded.
    /// </summary>
    public static class PreListDatenrickführung
    {
        /// <summary>
        /// Rebuilds the cached leader and co-trainer names of the booking's course, so that a
        /// newly assigned course leader appears there.
        /// </summary>
        public static void verifiySelectedParticpiantInCoursGroup(tblNMKurseTeilnehmer booking)
        {
            if (booking.Teamleiter) Data.centralTempDataStore.Instance().UpdateCoursleaderNamesToDictionaryForSpecificCourse(booking.GuidIDKurs);
            if (booking.CoTrainer) Data.centralTempDataStore.Instance().UpdateCoCoursleaderNamesToDictionaryForSpecificCourse(booking.GuidIDKurs);
        }
    }
}
