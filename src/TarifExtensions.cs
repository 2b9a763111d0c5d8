/*
 * Adds extension methods to participant bookings (tblTarifeTeilnehmer) and membership tariffs
 * (tblMitgliedschaft), and each one queries through that entity's own XPO Session. The channel
 * methods split a stored channel string and collect webinar dates whose status is not
 * nichtErfolgreich, Abgeschlossen or abgebrochen. The minute methods total course durations and
 * attendance-weighted durations, and the offer methods find tblOffersToConfirm rows by the
 * booking's repGuid. ZahlungsstromBuchen builds, saves and registers one tblCashTermine per
 * installment. It uses the booking, the chosen payment method and the static BookingMethods state,
 * whose tables, discount, accounts and VAT values must be filled before the call and whose tables
 * it changes in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DevExpress.Xpo;
using K3.classes;
using KursOrganizer;
using KursOrganizer.classes;
using KursOrganizer.moduls;

namespace K3Daten
{
    public static class TarifExtensions
    {
        /// <summary>
        /// Collects webinar dates for every channel in the linked tariff's ChannelSet and returns
        /// an empty list when that string is null or empty. A date whose course matches several of
        /// the channels is added once per matching channel, so the list can contain repeats.
        /// </summary>
        public static List<ChannelListSerie> GetChannelSetDateData(this tblTarifeTeilnehmer tarife)
        {
            var myChannels = new List<ChannelListSerie>();

            if (string.IsNullOrEmpty(tarife.RefIDToTarif.ChannelSet)) return myChannels;

            // The query runs on the booking's session, so the timeline entries it loads belong to
            // the same session as the booking.
            var xp = new XPQuery<tblKursTimelineMainEntry>(tarife.Session);
            var channelstrings = HelperClassStreamHelper.convertToList(tarife.RefIDToTarif.ChannelSet);

            foreach (var currentChannel in channelstrings)
            {
                // Keeps only webinar courses and compares the status enums as ints to drop the
                // three finished or failed states. The query runs when the inner foreach
                // enumerates it, once per channel.
                var dataSet = xp.Where(c => c.KursIDReftblKursPool.IsWebinar && c.KursIDReftblKursPool.ChannelSet.Contains(currentChannel) && (int)c.Status != (int)globals.statusForKurs.nichtErfolgreich && (int)c.Status != (int)globals.statusForKurs.Abgeschlossen && (int)c.Status != (int) globals.statusForKurs.abgebrochen);
                foreach (var n in dataSet)
                {
                    var item = new ChannelListSerie() {CourseName = n.DisplayedKursName, Coursenumber = n.Kursnummer, EndTime = n.EndTime, StartTime = n.StartTime};
                    myChannels.Add(item);
                }
            }

            return myChannels;
        }

        /// <summary>
        /// Runs the same channel query as the booking overload, but reads ChannelSet straight from
        /// the membership tariff instead of from a linked tariff.
        /// </summary>
        public static List<ChannelListSerie> GetChannelSetDateData(this tblMitgliedschaft tarife)
        {
            var myChannels = new List<ChannelListSerie>();

            if (string.IsNullOrEmpty(tarife.ChannelSet)) return myChannels;

            var xp = new XPQuery<tblKursTimelineMainEntry>(tarife.Session);
            var channelstrings = HelperClassStreamHelper.convertToList(tarife.ChannelSet);

            foreach (var currentChannel in channelstrings)
            {
                var dataSet = xp.Where(c => c.KursIDReftblKursPool.IsWebinar && c.KursIDReftblKursPool.ChannelSet.Contains(currentChannel) && (int)c.Status != (int)globals.statusForKurs.nichtErfolgreich && (int)c.Status != (int)globals.statusForKurs.Abgeschlossen && (int)c.Status != (int) globals.statusForKurs.abgebrochen);
                foreach (var n in dataSet)
                {
                    var item = new ChannelListSerie() {CourseName = n.DisplayedKursName, Coursenumber = n.Kursnummer, EndTime = n.EndTime, StartTime = n.StartTime};
                    myChannels.Add(item);
                }
            }

            return myChannels;
        }

        /// <summary>
        /// For course-type tariffs this builds "Kursnummer - name". For all other tariffs it builds
        /// the Description, followed by the InternalShortCode in parentheses when there is one:
        /// Description "Yoga" with code "Y1" gives "Yoga (Y1)", and with an empty code it gives
        /// "Yoga".
        /// </summary>
        public static string GetProductLabel(this tblTarifeTeilnehmer tarifeTeilnehmer)
        {
            if (tarifeTeilnehmer.RefIDToTarif.tarifDefinition == tblMitgliedschaft.tarifArt.Kurs)
            {
                // When ESRQRTextAufRechnungQuelle is Bereichsnummer, the booking's stored
                // KursBezeichung is used; otherwise the displayed name of the linked course is
                // used.
                if (publicProperties.Instance().PropertiesClass.ESRQRTextAufRechnungQuelle == CProperties.ESRQRReferenzQuellenText.Bereichsnummer)
                {
                    return tarifeTeilnehmer.Kursnummer + " - " + tarifeTeilnehmer.KursBezeichung;
                }
                else
                {
                    return tarifeTeilnehmer.Kursnummer + " - " + tarifeTeilnehmer.GuidIDFromCourse.DisplayedKursName;
                }
            }
            
            return tarifeTeilnehmer.RefIDToTarif.Description + (string.IsNullOrEmpty(tarifeTeilnehmer.RefIDToTarif.InternalShortCode) ? "" : " (" + tarifeTeilnehmer.RefIDToTarif.InternalShortCode + ")");
        }

        /// <summary>
        /// Sums Duration over every timeline entry of the booked course, whatever its status, and
        /// returns 0 when the booking has no course.
        /// </summary>
        public static decimal GetTotalMinutesOfBookedCourse(this tblTarifeTeilnehmer tarife)
        {
            if (tarife.GuidIDFromCourse == null) return 0;

            var aggregate = tarife.GuidIDFromCourse.KursTimeLine.Sum(x => x.Duration);
			return System.Convert.ToDecimal(aggregate);
        }

        /// <summary>
        /// Totals this participant's attendance across the booked course's timeline entries that
        /// are not abgebrochen, and returns 0 when there is no course.
        /// </summary>
        public static decimal GetTotalMinutesOfPresenceTimeInCourse(this tblTarifeTeilnehmer tarife)
        {
            if (tarife.GuidIDFromCourse == null) return 0;

            var xp = new XPQuery<tblNMKurseTeilnehmer>(tarife.Session);
            // Filters on the course ID, the timeline status and the participant's TNID, so only
            // this participant's attendance rows for this course are read.
            var dataSet = xp.Where(c => c.RefIDtblKursTimeline.GuidKursID.GuidKursID == tarife.GuidIDFromCourse.GuidKursID && (int)c.RefIDtblKursTimeline.Status != (int)globals.statusForKurs.abgebrochen && c.RefIDtblTeilnehmer.TNID == tarife.RefToTeilnehmer.TNID);
            decimal hours = 0;
            foreach (var n in dataSet)
            {
                // A row adds nothing unless Anwesend is true. With full attendance (100) the whole
                // duration of the timeline entry is added.
                if (n.Anwesend && n.AttendanceInPercent == 100)
                    hours += System.Convert.ToDecimal(n.RefIDtblKursTimeline.Duration);

                if (n.AttendanceInPercent < 100 && n.Anwesend)
                {
                    // Partial attendance adds a share of the duration. A value above 1 is read as
                    // a percentage and divided by 100, and a value of 1 or below is used as a
                    // fraction as it stands.
                    hours += System.Convert.ToDecimal(n.RefIDtblKursTimeline.Duration) * (n.AttendanceInPercent > 1 ? n.AttendanceInPercent / 100 : n.AttendanceInPercent);
                }
             }
            
            return System.Convert.ToDecimal(hours);
        }
        /// <summary>
        /// Returns true when at least one tblOffersToConfirm row carries this booking's repGuid.
        /// </summary>
        public static bool HasOnlineOffer(this tblTarifeTeilnehmer tarifeTeilnehmer)
        {
            var xp = new XPQuery<tblOffersToConfirm>(tarifeTeilnehmer.Session);
            var offer = xp.Where(c => c.RepGuidTarifeTeilnehmer == tarifeTeilnehmer.repGuid).FirstOrDefault();
            return offer != null;
        }

        /// <summary>
        /// Returns the first offer linked by repGuid, or null when there is none.
        /// </summary>
        public static tblOffersToConfirm GetOnlineOffer(this tblTarifeTeilnehmer tarifeTeilnehmer)
        {
            var xp = new XPQuery<tblOffersToConfirm>(tarifeTeilnehmer.Session);
            var offer = xp.Where(c => c.RepGuidTarifeTeilnehmer == tarifeTeilnehmer.repGuid).FirstOrDefault();
            return offer;
        }

        /// <summary>
        /// Returns the documents attached to the first linked offer, or an empty list when no offer
        /// exists.
        /// </summary>
        public static List<centralGeneratedDocuments> GetOnlineOfferAdditionalDocuments(this tblTarifeTeilnehmer tarifeTeilnehmer)
        {

            var retval = new List<centralGeneratedDocuments>();
            var xp = new XPQuery<tblOffersToConfirm>(tarifeTeilnehmer.Session);
            var offer = xp.Where(c => c.RepGuidTarifeTeilnehmer == tarifeTeilnehmer.repGuid).FirstOrDefault();
            if (offer != null)
                retval.AddRange(offer.AttachedDocs.ToList());
            return retval;


        }

        /// <summary>
        /// Creates, saves and registers one cash entry per installment and returns the first one.
        /// It returns null when the installment date step fails, and entries saved in earlier
        /// passes remain. It also returns null when the installment count is 0 or less, because the
        /// loop then never runs.
        /// </summary>
        public static tblCashTermine ZahlungsstromBuchen(this tblTarifeTeilnehmer tarifReferenz, System.Data.DataTable dtAusfuehrung, tblKursTimelineMainEntry main, paymentItem selectedZahlart, decimal CalculatedPrice, int GroupCashID) 
        {

            int anzahlTeilzahlungen;

            // With no payment method, or when reading anzahlZahlungen throws, the booking is
            // treated as a single payment.
            if (selectedZahlart == null)
            {
                anzahlTeilzahlungen = 1;
            }
            else
            {
                try
                {
                    anzahlTeilzahlungen = selectedZahlart.anzahlZahlungen;
                }
                catch
                {
                    anzahlTeilzahlungen = 1;
                }
            }

            // This stays false, so every created entry gets Auszahlung false.
            bool Abbuchung = false;

            var dtListRabattkartenTeilzahlungen = new List<System.Data.DataTable>();
            // These copies are taken before any splitting below. They keep the undivided extra
            // costs and discounts, and several storage rules serialize these copies later.
            var dtExtraKosten = BookingMethods.dtExtraKosten.Copy();
            var dtRabattkarten = BookingMethods.dtRabattkartenTabelle.Copy();
            var dtListExtraKosten = new List<System.Data.DataTable>();
            decimal ExtarKostenAnteilWert = 0;

            // A single payment, or a booking with no extra costs and no discount cards, puts one
            // element into each list. The extra-cost list holds the shared table itself rather
            // than a copy. With 3 installments and both tables empty, both lists hold only index
            // 0, so every installment falls back to that element when the tables are stored.
            if (anzahlTeilzahlungen <= 1 || (BookingMethods.dtExtraKosten.Rows.Count <= 0 && BookingMethods.dtRabattkartenTabelle.Rows.Count <= 0))
            {
                dtListExtraKosten.Add(BookingMethods.dtExtraKosten);
                dtListRabattkartenTeilzahlungen.Add(BookingMethods.dtRabattkartenTabelle.Copy());
            }
            else
            {
                // Each discount amount is divided evenly, e.g. 30 over 3 installments gives 10.
                // The value is parsed with the current culture. This changes the shared
                // BookingMethods table in place.
                foreach (System.Data.DataRow rabattkartenZeile in BookingMethods.dtRabattkartenTabelle.Rows)
                {
                    var ursprunglichEingegebenerRabattbetragString = rabattkartenZeile["RabattBetrag"].ToString();
                    var ursprünglicherRabattBetrag = System.Convert.ToDecimal(ursprunglichEingegebenerRabattbetragString, CultureInfo.CurrentCulture);
                    rabattkartenZeile["RabattBetrag"] = ursprünglicherRabattBetrag / anzahlTeilzahlungen;
                }
               
               
                // Each installment gets its own copy of the already divided discount table, so all
                // copies hold the same per-installment amounts.
                for (int i = 0; i < anzahlTeilzahlungen; i++)
                {
                    dtListRabattkartenTeilzahlungen.Add(BookingMethods.dtRabattkartenTabelle.Copy());
                }

                // Under even distribution, the first installment keeps a full copy of the extra
                // costs. Each later pass sets AnzahlEinheiten to 0 on the shared table and
                // recalculates the rows before copying. With 3 installments the list is therefore
                // full, zero, zero, and the shared table is left with zero units.
                if (publicProperties.Instance().PropertiesClass.RegelZurVerteilungDerExtrakostenBeiTeilzahlung == CProperties.teilZahlungsRegelExtrakosten.gleichMaessigAufAlleMonatsbetraegeVerteilen)
                {
                    ExtarKostenAnteilWert = HelperClassStreamHelper.getExtraKostenBruttoSumme(BookingMethods.dtExtraKosten) / anzahlTeilzahlungen;

                    for (int i = 0; i < anzahlTeilzahlungen; i++)
                    {
                        if (i == 0)
                            dtListExtraKosten.Add(BookingMethods.dtExtraKosten.Copy());
                        else
                        {
                            foreach (System.Data.DataRow kostenZeile in BookingMethods.dtExtraKosten.Rows)
                            {
                                kostenZeile["AnzahlEinheiten"] = 0;
                                HelperClassStreamHelper.getCalculatedDataRowExtrakosten(kostenZeile);
                            }
                            dtListExtraKosten.Add(BookingMethods.dtExtraKosten.Copy());
                        }

                    }
                }
                else if (publicProperties.Instance().PropertiesClass.RegelZurVerteilungDerExtrakostenBeiTeilzahlung == CProperties.teilZahlungsRegelExtrakosten.aufteilenDerPosten)
                {
                    ExtarKostenAnteilWert = HelperClassStreamHelper.getExtraKostenBruttoSumme(BookingMethods.dtExtraKosten) / anzahlTeilzahlungen;
                    foreach (System.Data.DataRow kostenZeile in BookingMethods.dtExtraKosten.Rows)
                    {
                        var ursprunglichEingegebenerPreis = kostenZeile["AnzahlEinheiten"].ToString();
                        var ursprünglicherPreis = System.Convert.ToDecimal(ursprunglichEingegebenerPreis, CultureInfo.CurrentCulture);
                        kostenZeile["AnzahlEinheiten"] = ursprünglicherPreis / anzahlTeilzahlungen;
                        HelperClassStreamHelper.getCalculatedDataRowExtrakosten(kostenZeile);
                    }
                    // The same shared table object is added once per installment, with no copy, so
                    // every list element shows any later change to that table.
                    for (int i = 0; i < anzahlTeilzahlungen; i++)
                    {
                        dtListExtraKosten.Add(BookingMethods.dtExtraKosten);
                    }
                }
            }


            tblCashTermine ersterCashTermin = null;
            for (int MonatsIndex = 0; MonatsIndex < anzahlTeilzahlungen; MonatsIndex++)
            {

                // The entry is created in the booking's session. zahlungsNummerTeilzahlung is
                // zero-based, so the first of three installments is 0.
                tblCashTermine maincash = new tblCashTermine(tarifReferenz.Session);

                maincash.AnzahlZahlungen = anzahlTeilzahlungen;
                maincash.zahlungsNummerTeilzahlung = MonatsIndex;
                maincash.CreatorCashTermin = "BookingServices";
                maincash.Auszahlung = Abbuchung;
                maincash.isProcessedCashTermine = false;
                maincash.GroupForSummaryInt = GroupCashID;
				maincash.dateCreateCashTermine = DateTime.Now;
                K3Daten.Data.cashTermineWrapper wrapper;
                // For a single payment, the execution date is FromDate minus the configured lead
                // days, adjusted by validateAusfuehrungstermin, or today when there are no lead
                // days. For example, 5 lead days moves the date 5 days before FromDate before that
                // adjustment.
                if (anzahlTeilzahlungen == 1)
                {
                    int tageimVorraus = 0;
                    // Tage im Voraus einziehen (nur wenn Sofort-Einzug nicht aktiv ist).
                    if ((publicProperties.Instance().PropertiesClass.FaelligkeitSofort == false) && (publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus != 0))
                        tageimVorraus = System.Convert.ToInt32(publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus);
                    

                    if (tageimVorraus != 0)
                        maincash.Ausfuehrungstermin = BookingMethods.validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * tageimVorraus));
                    else
                        maincash.Ausfuehrungstermin = DateTime.Today;
                }
                else
                {
                    // For installments with lead days, installment k is due on FromDate minus the
                    // lead days plus 30·k days, so with 5 lead days, installment 2 starts from
                    // FromDate plus 55 days. Without lead days, the date comes from row k, column
                    // 0 of dtAusfuehrung, so that table needs at least one row per installment.
                    try
                    {
						var deltadate = DateTime.MinValue;
                        int tageimVorraus = 0;
                        // Tage im Voraus einziehen (nur wenn Sofort-Einzug nicht aktiv ist).
                        if ((publicProperties.Instance().PropertiesClass.FaelligkeitSofort == false) && (publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus != 0))
                            tageimVorraus = System.Convert.ToInt32(publicProperties.Instance().PropertiesClass.BankeinzugEinmalzahlungTageImVorraus);

                        if (tageimVorraus != 0)
                        {
                            if (MonatsIndex == 0)
                                deltadate = BookingMethods.validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * tageimVorraus));
                            else
                                deltadate = BookingMethods.validateAusfuehrungstermin(tarifReferenz.FromDate.AddDays(-1 * tageimVorraus + (MonatsIndex * 30)));

                            maincash.Ausfuehrungstermin = deltadate;

                        }
                        else
                        {
                            deltadate = DateTime.Today;
                            // Convert.ToDateTime parses the cell text with the current culture.
                            maincash.Ausfuehrungstermin = System.Convert.ToDateTime(dtAusfuehrung.Rows[MonatsIndex][0].ToString());
                            
                            // Falls Datum korrigiert wurde. Case: "29.03.2028" generiert. dtAusführung aber ein Jahr zurück
                            if (maincash.Ausfuehrungstermin.Year < deltadate.Year)
                            {
                                // Replaces the year text in the caller's dtAusfuehrung row with
                                // the current year and parses the row again. The change is written
                                // back into that table.
                                dtAusfuehrung.Rows[MonatsIndex][0] = dtAusfuehrung.Rows[MonatsIndex][0].ToString().Replace(maincash.Ausfuehrungstermin.Year.ToString(), deltadate.Year.ToString());
                                maincash.Ausfuehrungstermin = System.Convert.ToDateTime(dtAusfuehrung.Rows[MonatsIndex][0].ToString());
                            }
                        }
                    }
                    catch
                    {
                        // verhindert das Stornieren / Abbuchen ohne angezeigtes Datum.
                        return null;
                    }
                    
                }

                // The full CalculatedPrice is used for every installment and is not divided here,
                // whereas Rabatt is split evenly by the installment count on the next line.
                if (maincash.CashBetrag <= 0)
                    maincash.CashBetrag = CalculatedPrice;

                maincash.Rabatt = BookingMethods.Rabatt / anzahlTeilzahlungen;

                // Account details are filled only for non-cash SEPA-based payments. The account
                // comes from the orderer when one is set, then from BookingMethods.externesKonto
                // when boolNutzeExternesKonto is set, and otherwise from the participant's first
                // account.
                if ((BookingMethods.Bareinnahme == false) && (selectedZahlart != null && selectedZahlart.isSEPABased))
                {
                    // zahlt ein Mitglied den Betrag? Wenn dies der Fall ist - übernehme Mitgliederdaten
                    if (tarifReferenz.Besteller != null)
                    {
                        // Any exception while loading or reading the orderer's first account is
                        // swallowed, and the bank fields stay unset.
                        try
                        {
                            tarifReferenz.Besteller.TeilnehmerBank.Load();
                            tblKonto firstKonto = tarifReferenz.Besteller.TeilnehmerBank[0];
                            maincash.Bank = firstKonto.Bank;
                            maincash.Blz = firstKonto.Blz;
                            maincash.Konto = firstKonto.Konto;
                            maincash.KontoInhaber = firstKonto.KontoInhaber;
                            maincash.Ort = firstKonto.Ort;
                            maincash.IBANKunde = firstKonto.IBANCode;
                            maincash.BICKunde = firstKonto.BICCode;
                        }
                        catch { }



                        // The customer number is ZusatzID under the Stammdatennummer rule and TNID
                        // otherwise. Buchungsvermerk2 reads like "BNr 42 (0/3)" for the first of
                        // three installments.
                        if (CProperties.Instance.SetzenDerKundennummer == CProperties.Kundennummersetzen.Stammdatennummer)
                        {
                            maincash.Buchungsvermerk1 = "KDNR " + tarifReferenz.Besteller.ZusatzID;
                        }
                        else
                        {
                            maincash.Buchungsvermerk1 = "KDNR " + tarifReferenz.Besteller.TNID;
                        }

                        maincash.Buchungsvermerk2 = "BNr " + tarifReferenz.AutoIDNMTeilnehmerTarife + " (" + MonatsIndex + "/" + anzahlTeilzahlungen + ")";
                        maincash.Barzahlung = false;

                    }
                    else
                    {
                        // Bezahlt externes Konto - hole Daten aus Kosten-Verursacher
                        if (BookingMethods.boolNutzeExternesKonto)
                        {
                            tblKonto firstKonto = BookingMethods.externesKonto;

                            maincash.Bank = firstKonto.Bank;
                            maincash.Blz = firstKonto.Blz;
                            maincash.Konto = firstKonto.Konto;
                            maincash.KontoInhaber = firstKonto.KontoInhaber;
                            maincash.Ort = firstKonto.Ort;
                            maincash.BICKunde = firstKonto.BICCode;
                            maincash.IBANKunde = firstKonto.IBANCode;

                            // Even though the external account pays, the customer number comes
                            // from the participant.
                            if (CProperties.Instance.SetzenDerKundennummer == CProperties.Kundennummersetzen.Stammdatennummer)
                            {
                                maincash.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.ZusatzID;
                            }
                            else
                            {
                                maincash.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.TNID;
                            }
                            maincash.Buchungsvermerk2 = "BNr " + tarifReferenz.AutoIDNMTeilnehmerTarife + " (" + MonatsIndex + "/" + anzahlTeilzahlungen + ")";
                            maincash.Barzahlung = false;
                        }
                        else
                        {
                            // Kostenverursacher bezahlt
                            tblKonto firstKonto = tarifReferenz.RefToTeilnehmer.TeilnehmerBank[0];
                            maincash.Bank = firstKonto.Bank;
                            maincash.Blz = firstKonto.Blz;
                            maincash.Konto = firstKonto.Konto;
                            maincash.KontoInhaber = firstKonto.KontoInhaber;
                            maincash.Ort = firstKonto.Ort;
                            maincash.IBANKunde = firstKonto.IBANCode;
                            maincash.BICKunde = firstKonto.BICCode;

                            if (CProperties.Instance.SetzenDerKundennummer == CProperties.Kundennummersetzen.Stammdatennummer)
                            {
                                maincash.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.ZusatzID;
                            }
                            else
                            {
                                maincash.Buchungsvermerk1 = "KDNR " + tarifReferenz.RefToTeilnehmer.TNID;
                            }
                            maincash.Buchungsvermerk2 = "BNr " + tarifReferenz.AutoIDNMTeilnehmerTarife + " (" + MonatsIndex + "/" + anzahlTeilzahlungen + ")";
                            maincash.Barzahlung = false;
                        }

                    }
                }
                else
                {
                    // Non-SEPA or cash bookings are marked as cash payments. Buchungsvermerk1 is
                    // the payment method's name, or null when no method was chosen.
                    maincash.Barzahlung = true;
                    maincash.Buchungsvermerk1 = selectedZahlart?.NameDesZahlverfahrens;
                }

                // The net value comes from the full CalculatedPrice and the course VAT value,
                // which is translated for the organizer address. This step reads GuidIDFromCourse
                // without a null check, so the booking must reference a course.
                maincash.OriginalNetto = BruttoNetto.getCalculatedNettoValue(CalculatedPrice, tarifReferenz.GuidIDFromCourse.KursIDReftblKursPool.UmsatzsteuerWert.vatTranslator(tarifReferenz.GuidIDFromCourse.VeranstalterAdresse), publicProperties.Instance().PropertiesClass);
                // Resolves the booking by its key through the entry's own session, so the
                // reference belongs to the same session as the entry.
                maincash.ReferenzTeilnehmerTarif = maincash.Session.GetObjectByKey<tblTarifeTeilnehmer>(tarifReferenz.AutoIDNMTeilnehmerTarife);
                if (maincash.Rabatt != 0)
                    maincash.RabattText = BookingMethods.addRabattText;

                maincash.AnzeigeString = "0";
                maincash.Mahnstufe = 0;

                maincash.RabattText = BookingMethods.addRabattText;
                // Only the first installment carries the base amount and its description.
                if (MonatsIndex == 0)
                {
                    maincash.SockelBetragNetto = BruttoNetto.getCalculatedNettoValue(BookingMethods.PreisSockelBetragBruttoNachAuswahl, BookingMethods.UmsatzSteuerSatzSonderBeitrag, publicProperties.Instance().PropertiesClass);
                    maincash.SockelBetragText = BookingMethods.PreisSockelBetragBeschreibung;
                }

                // The main and special-contribution VAT rates are both translated for the course's
                // organizer address. The VAT amount is derived from OriginalNetto.
                maincash.UmsatzSteuerHauptbetrag = tarifReferenz.GuidIDFromCourse.KursIDReftblKursPool.UmsatzsteuerWert.vatTranslator(tarifReferenz.GuidIDFromCourse.VeranstalterAdresse);
                maincash.UmsatzSteuerSockelBetrag = tarifReferenz.GuidIDFromCourse.KursIDReftblKursPool.UmsatzsteuerWertSonderbeitrag.vatTranslator(tarifReferenz.GuidIDFromCourse.VeranstalterAdresse);
                maincash.UmsatzsteuerWertWaehrung = BruttoNetto.getCalculatedUmsatzsteuerValue(maincash.OriginalNetto, tarifReferenz.GuidIDFromCourse.KursIDReftblKursPool.UmsatzsteuerWert.vatTranslator(tarifReferenz.GuidIDFromCourse.VeranstalterAdresse), publicProperties.Instance().PropertiesClass);

                // Both nachRechnungsstellung cases and sofortBeiBuchung with a single payment
                // store the undivided copies made at the start. Only sofortBeiBuchung with several
                // installments stores the per-installment tables. When the list is shorter than
                // the installment index it falls back to element 0, as in the case where both
                // tables were empty. Any other rule value leaves ExtraKostenTabelle unset.
                if ((publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung.nachRechnungsstellung) && anzahlTeilzahlungen == 1)
                {
                    maincash.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(dtExtraKosten);
                    maincash.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(dtRabattkarten);
                }
                else
                    if ((publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung.nachRechnungsstellung) && anzahlTeilzahlungen > 1)
                    {
                        maincash.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(dtExtraKosten);
                        maincash.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(dtRabattkarten);
                    }
                    else
                        if ((publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung.sofortBeiBuchung) && anzahlTeilzahlungen == 1)
                        {
                            maincash.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(dtExtraKosten);
                            maincash.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(dtRabattkarten);
                        }
                        else if ((publicProperties.Instance().PropertiesClass.RegelZurTeilzahlungsErzeugung == CProperties.teilzahlungsRegelRechnungsnummerErzeugung.sofortBeiBuchung) && anzahlTeilzahlungen > 1)
                        {
                            if (MonatsIndex < dtListExtraKosten.Count)
                            {
                                maincash.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(dtListExtraKosten[MonatsIndex]);
                                maincash.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(dtListRabattkartenTeilzahlungen[MonatsIndex]);
                            }
                            else
                            {
                                maincash.ExtraKostenTabelle = HelperClassStreamHelper.getStringFromTabelle(dtListExtraKosten[0]);
                                maincash.RabattkartenSpeicher = HelperClassStreamHelper.getStringFromTabelle(dtListRabattkartenTeilzahlungen[0]);
                            }

                        }

				// Turns every period in the serialized extra-cost text into a comma, decimal
				// points included.
				if (maincash.ExtraKostenTabelle != null)					
					maincash.ExtraKostenTabelle = maincash.ExtraKostenTabelle.Replace(".", ",");

                // Whichever branch runs, the entry ends up with main's VeranstalterAdresse, or
                // null when main has none. The BWLErlaubeMehrereFirmenKonten setting does not
                // change that outcome, and main must not be null.
                if (publicProperties.Instance().PropertiesClass.BWLErlaubeMehrereFirmenKonten == CProperties.mehrereKonten.Ja | main.VeranstalterAdresse != null)
                {
                    if (main.VeranstalterAdresse != null)
                    {
                        tblTeilnehmer firmenkonto = main.VeranstalterAdresse;
                        maincash.VeranstalterAdresse = firmenkonto;
                    }
                    else
                    {
                        maincash.VeranstalterAdresse = null;
                    }

                }
                else
                {
                    maincash.VeranstalterAdresse = null;
                }

				// Every installment stores the same VAT detail table from the shared
				// BookingMethods state.
				maincash.UmsatzsteuerDetailBetraege = HelperClassStreamHelper.getStringFromTabelle(BookingMethods.dtUmsatzsteuer);
				maincash.IsGutschrift = false;

                maincash.inBuchhaltungUebertragen = false;

                maincash.entwertet = false;

                maincash.forDeletion = false;

                // Resolves the orderer in the entry's session by TNID. The null-conditional passes
                // a null key when the booking has no orderer.
                maincash.Besteller = maincash.Session.GetObjectByKey<tblTeilnehmer>(tarifReferenz.Besteller?.TNID);


                if (selectedZahlart != null)
                    maincash.Zahlart = selectedZahlart.NameDesZahlverfahrens;
                else
                    maincash.Zahlart = "Bar";

                // The entry is saved first. With replication on, it then gets a new repGuid, a
                // replication entry marked awaitingUpdate, and a second save.
                maincash.Save();
                if (globaleWerte.Instance().nutzeReplikation)
                {
					maincash.repGuid = HelperClassStreamHelper.getGuid();
					HelperClassStreamHelper.setReplikationsEintraege(replikationsStatus.propClass.NMCash, replikationsStatus.repStatus.awaitingUpdate, maincash.repGuid, null);
					maincash.Save();
                }


                // SEPA dates are set only after the entry has been saved.
                BookingMethods.setSEPADates(maincash);


                // The debtor account check runs only when the orderer is the booked participant.
                // It relies on ReferenzTeilnehmerTarif having been resolved above.
                if (maincash.Besteller != null && maincash.ReferenzTeilnehmerTarif.RefToTeilnehmer.TNID == maincash.Besteller.TNID)
                    K3Daten.Data.DebitorenKontenCheck.checkDebitorenKontoAndCreateBasedOnRules(tarifReferenz.RefToTeilnehmer);


                // The entry joins the shared cash collection only when that collection uses the
                // same session, since an XPO collection holds objects from its own session.
                if (K3Daten.Data.CashLoaders.Instance().xpCashTermine.Session == maincash.Session)
                    K3Daten.Data.CashLoaders.Instance().xpCashTermine.Add(maincash);

                // Every entry is copied into a wrapper and appended to the shared wrapper list,
                // whatever its session.
                wrapper = new Data.cashTermineWrapper();
                Data.CashLoaders.copyCashTerminToWrapper(wrapper, maincash);
                Data.CashLoaders.Instance().cashWrapperList.Add(wrapper);

                if (ersterCashTermin == null)
                    ersterCashTermin = maincash;
            }

            return ersterCashTermin;


        }
        }
}
