/*
 * Builds the list of participant course dates that a course leader's billing still has to check.
 * It first gathers the dates the leader attends, then collects IDs to exclude: dates already
 * covered by the leader's billing and remaining dates from credit notes. Finally it selects every
 * participant row on those dates that is not excluded, is not listed in the temporary store and
 * starts before the cutoff. The class also holds shared billing containers as static fields and a
 * source enum.
 */
using K3Daten.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo;
using K3Daten.Data;


namespace K3Daten
{
    public static partial class procHelper
    {
        /// <summary>
        /// Returns an empty list when no debitor/creditor record exists for KursleiterTNID;
        /// otherwise it returns one row per qualifying participant date.
        /// </summary>
        public static BindingList<Abrechnungspruefung> getNonProcessedItemsCoursleaders(int KursleiterTNID, DateTime maxDate)
        {
            var itemList = new BindingList<Abrechnungspruefung>();
            List<int> termineDesTrainersInt;
            List<Abrechnungspruefung> abrechnungspruefungsliste = new List<Abrechnungspruefung>();
            // Kurse, bei denen noch im Abrechnungszeitraum der Kunde nicht anwesend war und in Rechnung gestellt werden soll.
            // Zuerst Kursleiter finden, der zum Kurs eingetragen wurde.
            var deKRItem = new DevExpress.Xpo.XPQuery<tblDebitorenKreditorenManagement>(DevExpress.Xpo.XpoDefault.Session)
                   .Where(c => c.RefTotblTeilnehmerDeKr.TNID == KursleiterTNID);

            if (deKRItem.Count() > 0)
            {
                // Only the first matching record is used, and its honorarium percentage is copied
                // into every result row.
                var kursleiter = deKRItem.FirstOrDefault();

                decimal anteilTrainer = kursleiter.KursleiterHonorarInProzent;
                termineDesTrainersInt = new List<int>();
                var nichtZuPruefen = new List<int>();
                abrechnungspruefungsliste.Clear();
                itemList.Clear();
                var tabKundenTermine = new XPQuery<tblNMKurseTeilnehmer>(DevExpress.Xpo.XpoDefault.Session);
                // Selects rows where the leader is entered as a participant. Comparing the
                // timeline's course GUID with the row's GuidIDKurs keeps only rows whose date
                // belongs to that row's own course.
                var kursTeilnehmer = tabKundenTermine.Where(c => c.RefIDtblTeilnehmer.TNID == KursleiterTNID && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == c.GuidIDKurs);
                foreach (var w in kursTeilnehmer)
                {
                    // The date IDs collected here later select every participant booked on the
                    // same dates.
                    termineDesTrainersInt.Add(w.RefIDtblKursTimeline.AutoIDKursDates);
                }

                foreach (var w in kursTeilnehmer)
                {
                    termineDesTrainersInt.Add(w.RefIDtblKursTimeline.AutoIDKursDates);
                    // Calls getTermineKundenabrechnung with the leader row's
                    // termineTrainerAbrechnung. Each returned entry with non-null Data has its
                    // AutoIDNMTeilnehmerKurse added to nichtZuPruefen.
                    var res = w.getTermineKundenabrechnung(w.termineTrainerAbrechnung);

                    foreach (var uu in res.Data)
                    {
                        if (uu.Data != null)
                        {

                            using (var val = new Abrechnungspruefung
                            {
                                AnteilTrainerProzent = anteilTrainer,
                                Datensatz = uu.Data,
                                abgerechnetAm = uu.Data.abgerechnetAm,
                                AbrechnungsIDRechnung = uu.Data.AbrechnungsIDRechnung,
                                AbwesenheitsGrund = uu.Data.AbwesenheitsGrund,
                                Anwesend = uu.Data.Anwesend,
                                BookingDate = uu.Data.BookingDate.ToShortDateString(),
                                DisplayedKursName = uu.Data.RefIDtblKursTimeline.DisplayedKursName,
                                DisplayName = uu.Data.RefIDtblTeilnehmer.DisplayName,
                                DisplayNameRaum = uu.Data.RefIDtblKursTimeline.KursRaumID.DisplayName,
                                Kursnummer = uu.Data.RefIDtblKursTimeline.Kursnummer,
                                StartTime = uu.Data.RefIDtblKursTimeline.StartTime
                            })
                            {
                                nichtZuPruefen.Add(uu.AutoIDNMTeilnehmerKurse);
                                val.isAbrechnungsdate = true;
                            }
                        }
                    }
                }

                // Only entries for this TNID that are flagged IsGutschrift count. Every remaining
                // date returned for their record is added to the exclusion list.
                var lstDKRCancelData = CashLoaders.Instance().cashWrapperList.Where(c => c.TNID == KursleiterTNID && c.IsGutschrift == true);
                foreach (var ms in lstDKRCancelData)
                {
                    //wenn ein Kurstermin aufgrund einer Kündigung nachberechnet wurde, dann scheint hier der KT auf ->dann nicht einbeziehen
                    var rs = ms.Datensatz.getRestTermineKundenabrechnung(ms.Datensatz.RestTermineKundenabrechnung);
                    foreach (var ef in rs.Data)
                    {
                        nichtZuPruefen.Add(ef.AutoIDNMTeilnehmerKurse);
                    }
                }

                // Participant rows on any collected date that pass the same course consistency
                // check, have Teilnehmer set to true and a timeline Status other than 4. The query
                // is built here and only runs when the loop below enumerates it.
                var termine = from c in tabKundenTermine
                              where termineDesTrainersInt.Contains(c.RefIDtblKursTimeline.AutoIDKursDates)
                              && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == c.GuidIDKurs
                              && c.Teilnehmer == true
                              && (int)c.RefIDtblKursTimeline.Status != 4
                              select c;

                foreach (var termin in termine)
                {

                    // Looks up entries in listLessDates that match this participant and the course
                    // GUID compared as a string; any match keeps the row out.
                    var listLeassDatesOfCurrentCourseAndCourseLeader = centralTempDataStore.Instance().listLessDates.Where(c=>c.TNID ==termin.RefIDtblTeilnehmer.TNID && c.guid == termin.GuidIDKurs.ToString());
                        
                    var IsNotToCheck = listLeassDatesOfCurrentCourseAndCourseLeader.Count();

                    // A row is kept only if its ID is not in nichtZuPruefen, its date starts
                    // strictly before maxDate and no listLessDates entry matched. For example,
                    // with maxDate at 1 March 00:00, a date starting at that exact moment is left
                    // out.
                    if (!nichtZuPruefen.Contains(termin.AutoIDNMKursTeilnehmer) && termin.RefIDtblKursTimeline.StartTime <maxDate && IsNotToCheck==0)
                    {
                        var val = new Abrechnungspruefung
                        {
                            AnteilTrainerProzent = anteilTrainer,
                            Datensatz = termin,
                            abgerechnetAm = termin.abgerechnetAm,
                            AbrechnungsIDRechnung = termin.AbrechnungsIDRechnung,
                            AbwesenheitsGrund = termin.AbwesenheitsGrund,
                            Anwesend = termin.Anwesend,
                            BookingDate = termin.BookingDate.ToShortDateString(),
                            DisplayedKursName = termin.RefIDtblKursTimeline.DisplayedKursName,
                            DisplayName = termin.RefIDtblTeilnehmer.DisplayName,
                            DisplayNameRaum = termin.RefIDtblKursTimeline.KursRaumID.DisplayName,
                            Kursnummer = termin.RefIDtblKursTimeline.Kursnummer,
                            StartTime = termin.RefIDtblKursTimeline.StartTime,
                            isAbrechnungsdate = false
                        };
                        // Rows added here carry isAbrechnungsdate false, which marks them as still
                        // unbilled dates.
                        itemList.Add(val);
                    }

                }
            }

            return itemList;
        }

        /// <summary>
        /// Static containers created once per process; all code that reads them through procHelper
        /// works on the same instances.
        /// </summary>
        public static CNachberechnungsDaten nachberechnungen = new CNachberechnungsDaten();
        public static CNachberechnungsDaten nachberechnungenGebietsleiter = new CNachberechnungsDaten();
        public static CNachberechnungsDaten regulaereAbrechnung = new CNachberechnungsDaten();
        public static CAbrechnungsdatenJeTermin alleAbrechnungstermineDerTeilnehmer = new CAbrechnungsdatenJeTermin();

        /// <summary>
        /// Values 0 to 2 are assigned explicitly, each with a localized display text.
        /// </summary>
        public enum SourceShortURL
        {
            [LocalizedEnumDescription("Kurspool")]
            Kurspool = 0,
            [LocalizedEnumDescription("Mitgliedschaft")]
            Mitgliedschaft = 1,
            [LocalizedEnumDescription("Products")]
            Products = 2
        }
    }

}
