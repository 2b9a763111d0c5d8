namespace K3Daten
{
    /// <summary>
    /// Global definitions of the program.
    /// </summary>
    public class globals
    {
        /// <summary>
        /// Outcome states of a course, as stored in its status (see buchungsStatus).
        /// </summary>
        public enum statusForKurs
        {
            Abgeschlossen = buchungsStatus.Abgeschlossen,
            abgebrochen = buchungsStatus.Abgebrochen,
            nichtErfolgreich = buchungsStatus.abgesagt
        }
    }
}
