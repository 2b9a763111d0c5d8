using System;

namespace K3Daten
{
    /// <summary>
    /// Utilisation of one course date: booked participants, waiting list and make-up participants
    /// against the minimum and maximum of the course.
    /// </summary>
    public class auslastungsWrapper
    {
        public int AutoIDKursdates { get; set; }
        public Guid guid { get; set; }
        public DateTime Datum { get; set; }
        public DateTime DatumOhneZeit { get; set; }
        public string KursnameLang { get; set; }
        public string Stadt { get; set; }
        public string Standort { get; set; }
        public int Teilnehmer { get; set; }
        public int Warteliste { get; set; }
        public int Nachholer { get; set; }
        public int MindestTeilnehmer { get; set; }
        public int MaxTeilnehmer { get; set; }
    }
}
