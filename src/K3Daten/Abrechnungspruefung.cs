using System;

namespace K3Daten
{
    /// <summary>
    /// A course date of a course leader checked for billing: isAbrechnungsdate marks a date that
    /// is already billed, false an open one.
    /// </summary>
    public class Abrechnungspruefung : IDisposable
    {
        public tblNMKurseTeilnehmer Datensatz { get; set; }
        public decimal AnteilTrainerProzent { get; set; }
        public DateTime abgerechnetAm { get; set; }
        public string AbrechnungsIDRechnung { get; set; }
        public string AbwesenheitsGrund { get; set; }
        public bool Anwesend { get; set; }
        public string BookingDate { get; set; }
        public string DisplayedKursName { get; set; }
        public string DisplayName { get; set; }
        public string DisplayNameRaum { get; set; }
        public string Kursnummer { get; set; }
        public DateTime StartTime { get; set; }
        public bool isAbrechnungsdate { get; set; }

        /// <summary>
        /// Lets go of the persistent entry.
        /// </summary>
        public void Dispose()
        {
            Datensatz = null;
        }
    }
}
