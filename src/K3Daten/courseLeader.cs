namespace K3Daten
{
    /// <summary>
    /// A course leader or assistant offered for selection when course leaders are booked onto a
    /// course.
    /// </summary>
    public class courseLeader
    {
        public tblTeilnehmer Datensatz { get; set; }
        public int TNID { get; set; }
        public string DisplayName { get; set; }
        public string PLZ { get; set; }
        public string Ort { get; set; }
        public string Qualifikationen { get; set; }
        public string ZusatzQualifikationen { get; set; }
        public bool ImWebAktivKursleiter { get; set; }
        public bool Selected { get; set; }
    }
}
