/*
 * Holds one billing row as plain settable properties with no logic of its own. Any link between
 * the rates, the chosen rate kind and the amounts therefore exists only in the code that fills the
 * row.
 */
using System;

namespace K3Daten
{
    /// <summary>
    /// One row of the course-leader billing: a course-leader or assistant entry with its rates and
    /// the fee worked out for it (filled by centralTempDataStore.copyAbrechnungsWrapper).
    /// </summary>
    public class abrechnungsWrapper
    {
        /// <summary>
        /// Which rate the fee was taken from.
        /// </summary>
        public enum AbrechungsBetrag
        {
            /// <summary>
            /// Standard is the enum's zero value, so a newly created row reports Standard as its
            /// Abrechungssatz until that property is set.
            /// </summary>
            Standard,
            eigenerTL,
            streamTL,
            eigenerASS,
            streamASS,
            TeamleiterHonorarJeStundeIndirekt,
            TeamleiterHonorarJeStundePool,
            AssistentHonorarJeStundeIndirekt,
            AssistentHonorarJeStundePool
        }

        public tblNMKurseTeilnehmer Datensatz { get; set; }
        public int DatensatzNMKursTeilnehmer { get; set; }
        public int Abrechnungsnummer { get; set; }
        public int AbrechnungsnummerGebietsleiter { get; set; }
        public AbrechungsBetrag Abrechungssatz { get; set; }
        public bool Anwesend { get; set; }
        public bool inAbrechnungEingetragen { get; set; }
        public bool isAssistent { get; set; }
        public bool isTeamleiter { get; set; }
        public bool isKrankheitstag { get; set; }
        public string KrankheitsText { get; set; }
        public int TNIDTeilnehmer { get; set; }
        public string DisplayName { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string GuidIDKurs { get; set; }
        public string Kursname { get; set; }
        public string Kursnummer { get; set; }
        public buchungsStatus kursStatus { get; set; }
        /// <summary>
        /// DateTime is a value type, so StartTime reads as DateTime.MinValue until it is set.
        /// </summary>
        public DateTime StartTime { get; set; }
        public string Uhrzeiten { get; set; }
        /// <summary>
        /// Being a decimal, the duration can hold fractional hours, e.g. 1.5 for one and a half
        /// hours.
        /// </summary>
        public decimal DauerInStunden { get; set; }
        public string CostCentre { get; set; }
        public string Note { get; set; }
        public decimal StundensatzTeamleiter { get; set; }
        public decimal StundensatzAssistent { get; set; }
        public decimal StundensatzTeamleiterVonKrusGrundlagen { get; set; }
        public decimal StundensatzAssistentVonKursGrundlagen { get; set; }
        public decimal genutzerBetrag { get; set; }
        public decimal genutzerGesamtBetrag { get; set; }
        /// <summary>
        /// provisionsBetrag and Provisionsbetrag are two separate properties whose names differ
        /// only in the case of the first letter. Setting one leaves the other at 0.
        /// </summary>
        public decimal provisionsBetrag { get; set; }
        public decimal Provisionsbetrag { get; set; }
        public decimal prozentAnteil { get; set; }
        public decimal prozentAnzteilVorgesetzter { get; set; }
        public decimal Umsatzsteuer { get; set; }
        /// <summary>
        /// These counts are decimals, so they combine with the decimal rates and amounts without
        /// conversion.
        /// </summary>
        public decimal AnzahlValiderTeilnehmer { get; set; }
        public decimal AnzahlNichtBezahlterTeilnehmer { get; set; }
    }
}
