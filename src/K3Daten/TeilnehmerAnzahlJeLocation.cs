namespace K3Daten
{
    /// <summary>
    /// Participant limits of a course template at one location (an entry of
    /// abweichendeTeilnehmerAnzahlJeLocation.ClientConfiguration).
    /// </summary>
    public class TeilnehmerAnzahlJeLocation
    {
        public int locID { get; set; }
        public int anzahlTeilnehmer { get; set; }
        public int MinAnzahlTeilnehmer { get; set; }
    }
}
