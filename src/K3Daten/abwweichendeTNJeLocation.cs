namespace K3Daten
{
    /// <summary>
    /// The per-location participant limits of one course template.
    /// </summary>
    public class abwweichendeTNJeLocation
    {
        public int poID { get; set; }
        public abweichendeTeilnehmerAnzahlJeLocation classData { get; set; }
    }
}
