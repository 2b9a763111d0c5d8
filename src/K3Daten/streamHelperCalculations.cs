using System;
using System.Globalization;
using K3.classes;
using KursOrganizer.classes;

namespace K3Daten
{
    /// <summary>
    /// Recalculation of instalments under the flat-rate taxation.
    /// </summary>
    public class streamHelperCalculations
    {
        /// <summary>
        /// How the booking is split into instalments.
        /// </summary>
        public enum teilbuchungsoption
        {
            Global,
            keine,
            keineTeilbuchung,
            Gleitkommabuchung,
            mehrereTeilbuchungen,
            TeilbuchungNormal,
            aufUmsatzSteuerGeteilt
        }

        /// <summary>
        /// Recalculates the VAT of an instalment from its gross amount (CashBetrag) at the rate that
        /// applies under the flat-rate taxation: rate, VAT amount and VAT table. The net share is
        /// taken of the whole booking (CashBetrag times anzahlZahlungen) and rounded to cents, except
        /// for Gleitkommabuchung, which keeps the unrounded share.
        /// </summary>
        public static void calculatePreis(tblCashTermine cash, teilbuchungsoption option = teilbuchungsoption.Global, int anzahlZahlungen = 1)
        {
            decimal satz = HelperClassStreamHelper.getAlternativeVATValue(cash.UmsatzSteuerHauptbetrag.ToString(CultureInfo.InvariantCulture));
            int teile = Math.Max(anzahlZahlungen, 1);
            decimal netto = BruttoNetto.getCalculatedNettoValue(cash.CashBetrag * teile, satz, publicProperties.Instance().PropertiesClass) / teile;
            if (option != teilbuchungsoption.Gleitkommabuchung) netto = Math.Round(netto, 2);

            cash.UmsatzSteuerHauptbetrag = satz;
            cash.UmsatzsteuerWertWaehrung = cash.CashBetrag - netto;
            cash.UmsatzsteuerDetailBetraege = HelperClassStreamHelper.getStringFromTabelle(HelperClassStreamHelper.addRowdtUmsatzsteuer(HelperClassStreamHelper.createdtUmsatzsteuer(), netto, satz, true));
        }
    }
}
