namespace K3Daten
{
    /// <summary>
    /// A course-leader date with the number of its participants that could not be billed yet.
    /// </summary>
    public class terminNichtAbrechnung
    {
        public tblNMKurseTeilnehmer Data { get; set; }
        public int nichtAbgerechnet { get; set; }
    }
}
