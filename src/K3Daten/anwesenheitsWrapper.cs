using System;

namespace K3Daten
{
    /// <summary>
    /// One row of the attendance list: a booking on a course date with participant, course,
    /// tariff and the participant limit of the room's location (filled by
    /// globaleWerteZentral.copyAnwesenheitsTermineWrapper).
    /// </summary>
    public class anwesenheitsWrapper
    {
        public tblNMKurseTeilnehmer Datensatz { get; set; }
        public int TNID { get; set; }
        public string DisplayName { get; set; }
        public string Kursname { get; set; }
        public string Kursnummer { get; set; }
        public DateTime StartTime { get; set; }
        public bool Anwesend { get; set; }
        public string AbwesenheitsGrund { get; set; }
        public string Tarif { get; set; }
        public int MaxTeilnehmer { get; set; }
    }
}
