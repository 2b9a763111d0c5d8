using System;
using System.Linq;
using DevExpress.Xpo;
using KursOrganizer;

namespace K3Daten
{
    public static partial class BookingMethods
    {
        private static bool _SetRabattOptionsAndTarifOptions;

        public static tblTeilnehmer teil { get; set; }

        public static tblKursTimelineMainEntry main { get; set; }

        public static tblKursPool kurspool { get; set; }

        public static XPCollection<tblKursTimeline> xpSelectedTimeLine { get; set; }

        public static XPCollection<tblNMKurseTarife> xpAktuelleTarife { get; set; }

        public static XPCollection<tblNMKurseTarife> xpAktuelleTarifeOriginal { get; set; }

        public static XPCollection<tblTarifeTeilnehmer> xpAktuelleTarifeTeilnehmer { get; set; }

        public static XPCollection<tblTarifeTeilnehmer> xpRabattKarte { get; set; }

        public static paymentItem selectedZahlart { get; set; }

        /// <summary>
        /// Sets the session that the booking code reads, the default session.
        /// </summary>
        public static Session usedSession
        {
            set { XpoDefault.Session = value; }
        }

        /// <summary>
        /// The contract of the current booking, which the instalments and the invoice refer to.
        /// </summary>
        public static tblTarifeTeilnehmer ausgewaelterTarifDesTeilnehmers { get; set; }

        /// <summary>
        /// The contract that bookPersonMembership saved last.
        /// </summary>
        public static tblTarifeTeilnehmer UsedVoucherCard { get; set; }

        /// <summary>
        /// The factor of the family discount from the family size that getRabattIndikator found: 1
        /// gives 0, 2 gives 2, more gives 1.
        /// </summary>
        public static int RabattMultiplikator
        {
            get
            {
                if (_RabattMultiplikator == 1)
                    return 0;
                if (_RabattMultiplikator == 2)
                    return 2;
                if (_RabattMultiplikator > 2)
                    return 1;
                return _RabattMultiplikator;
            }
        }

        public static bool getRabattIndikator(tblTeilnehmer teilnehmer, string kursKennung, Session session = null)
        {
            return getRabattIndikator(teilnehmer, kursKennung, CProperties.spezialRabatte.WieKursOrganizer, session);
        }

        /// <summary>
        /// Whether other members of the participant's family (the same payer) hold a running course
        /// contract of this kind: by the start of the course number, or with Agressiv by the text
        /// anywhere in course number or name. The family size found, the participant included,
        /// goes into RabattMultiplikator.
        /// </summary>
        public static bool getRabattIndikator(tblTeilnehmer teilnehmer, string kursKennung, CProperties.spezialRabatte modus, Session session = null)
        {
            int zahler = teilnehmer.Payer ? teilnehmer.TNID : teilnehmer.Reference;
            int angehoerige = zahler == 0 ? 0 : new XPQuery<tblTarifeTeilnehmer>(session ?? XpoDefault.Session)
                .Where(c => !c.Expired && c.GuidIDFromCourse != null && c.RefToTeilnehmer.TNID != teilnehmer.TNID
                    && (c.RefToTeilnehmer.TNID == zahler || c.RefToTeilnehmer.Reference == zahler))
                .ToList()
                .Where(c => modus == CProperties.spezialRabatte.Agressiv
                    ? (c.GuidIDFromCourse.Kursnummer + c.GuidIDFromCourse.Kursname).ToLower().Contains(kursKennung.ToLower())
                    : (c.GuidIDFromCourse.Kursnummer ?? string.Empty).StartsWith(kursKennung))
                .Select(c => c.RefToTeilnehmer.TNID)
                .Distinct()
                .Count();
            _RabattMultiplikator = angehoerige + 1;
            return angehoerige > 0;
        }

        /// <summary>
        /// One line of the price text: the label with its colon in a column, then the sign (+, -,
        /// =) and the amount, as getGrundbetragVomAnzeigeString reads it back.
        /// </summary>
        public static string getFormattedPreisLabel(string label, string betrag, string vorzeichen)
        {
            return string.Format("{0,-26} {1} {2}", label + ":", vorzeichen, betrag);
        }

        /// <summary>
        /// Dates a debit instalment: its payment day is the due date moved past a weekend, and with
        /// the setting bestaetigteKontoBuchung its contract gets the SEPA mandate date if it has
        /// none. Cash payments stay as they are.
        /// </summary>
        public static void setSEPADates(tblCashTermine cash)
        {
            if (cash.Barzahlung)
                return;
            tblTarifeTeilnehmer vertrag = cash.ReferenzTeilnehmerTarif;
            if (vertrag != null && vertrag.contractAndSepaConfirmedDate == DateTime.MinValue
                && K3.classes.publicProperties.Instance().PropertiesClass.SEPAMandatsdatumErzeugung == CProperties.sepaMandatsdatumErzeugung.bestaetigteKontoBuchung)
            {
                vertrag.contractAndSepaConfirmedDate = DateTime.Now;
                vertrag.Save();
            }
            DateTime tag = cash.Ausfuehrungstermin;
            while (tag.DayOfWeek == DayOfWeek.Saturday || tag.DayOfWeek == DayOfWeek.Sunday)
                tag = tag.AddDays(1);
            cash.calculatedPaymentDay = tag;
            cash.Save();
        }

        /// <summary>
        /// Counts the course units of the booking (courseUnitsForCalculation) on the participant's
        /// course unit account.
        /// </summary>
        public static void setCourseUnitsDuringBooking(tblTarifeTeilnehmer vertrag, bool IsForSummarizing)
        {
            tblTeilnehmer teilnehmer = vertrag.RefToTeilnehmer;
            CourseUnitCounter konto = teilnehmer.getCourseUnitCounters();
            konto.data.Add(new CourseUnitCounterItems
            {
                Selector = CourseUnitCounterItems.AddOrSubtractChooser.Add,
                CreationSource = CourseUnitCounterItems.creationSource.Calculated,
                courseUnits = courseUnitsForCalculation,
                originalVAlue = courseUnitsForCalculation,
                IsForSummarizing = IsForSummarizing,
                firstCourseDate = vertrag.FromDate,
                GuidIDFromCourse = vertrag.GuidIDFromCourse?.GuidKursID.ToString(),
                uniqueCourseItemtifier = vertrag.Kursnummer + " " + vertrag.DisplayedKursName,
                createdBy = login_helper.GetUser,
                createdOn = DateTime.Now
            });
            teilnehmer.setCourseUnitCounters(konto);
            teilnehmer.Save();
        }

        /// <summary>
        /// Takes the prices of the course template into the booking state and lists them in
        /// priceData: the normal price, the reduced one where set, and the additional prices. With
        /// prices per single unit an item holds the unit price and the units charged.
        /// </summary>
        public static void handlePreis(tblKursPool pool)
        {
            UmsatzSteuerSatz = pool.UmsatzsteuerWert.vatTranslator(pool.VeranstalterAdresse);
            UmsatzSteuerSatzReduzierterHauptBetrag = UmsatzSteuerSatz;
            UmsatzSteuerSatzSonderBeitrag = pool.UmsatzsteuerWertSonderbeitrag.vatTranslator(pool.VeranstalterAdresse);
            PreisBasiertAufEinzelStunden = pool.PreisBasiertAufEinzelstunden;
            PreisNetto = pool.GesamtPreis;
            PreisNettoReduzierterBetrag = pool.ReduzierterBetragNetto;
            PreisEinzelStundenNetto = pool.BasispreisEinheit;
            PreisEinzelStundeNettoReduziert = pool.ReduzierterBetragEinzelstunden;
            PreisSockelBetrag = pool.EinmalBetragNetto;
            PreisSockelBetragReduziert = pool.ReduzierterSonderBetrag;
            PreisSockelBetragBeschreibung = pool.EinmalBetragText;

            // The same units as PreisNetto charges for single-unit prices.
            decimal einheiten = K3.classes.publicProperties.Instance().PropertiesClass.kursbuchungPreisAnpassungSpaeteinstieg != CProperties.kursPreisAnpassungBeiSpaeteinstieg.immerKomplettenBetragBerechnen
                ? AnzahlKursEinheitenPreisAnpassung
                : AnzahlKurseinheiten;
            void preis(string beschreibung, decimal netto, decimal ust)
            {
                priceData.Add(new priceDetails { Description = beschreibung, baseAmountNetto = netto, VAT = ust, isCourseUnitBased = PreisBasiertAufEinzelStunden, courseUnits = einheiten });
            }

            priceData.Clear();
            preis("Normalpreis", PreisBasiertAufEinzelStunden ? PreisEinzelStundenNetto : PreisNetto, UmsatzSteuerSatz);
            if (PreisNettoReduzierterBetrag > 0 || PreisEinzelStundeNettoReduziert > 0)
                preis("Reduzierter Preis", PreisBasiertAufEinzelStunden ? PreisEinzelStundeNettoReduziert : PreisNettoReduzierterBetrag, UmsatzSteuerSatzReduzierterHauptBetrag);
            foreach (additionalPrice zusatz in pool.getAdditionalPrices(pool.additionalPriceInformation).ClientConfiguration)
                preis(zusatz.Description, zusatz.PreisNetto, zusatz.VAT.vatTranslator(pool.VeranstalterAdresse));
        }
    }
}
