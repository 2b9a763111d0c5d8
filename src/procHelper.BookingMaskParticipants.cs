/*
 * Builds the participant rows of a course's booking mask from XPO queries, and offers small
 * helpers for appending diagnostic lines to a file, flagging enrolments for later invoicing and
 * opening the participant table with default arguments. dtMapDistinctTeilnehmerDatumBookingMaske
 * first reads the course's enrolments in a date range, the latest enrolment id per participant and
 * the participant's booked tariffs. It then joins these in memory by participant TNID and finally
 * copies booking notes from the enrolment table onto the matching rows. Rows it cannot build, and
 * tariffs or participants lacking booking data, are appended to MissingBookingData.txt beside the
 * assembly through WriteFile.
 */
using DevExpress.CodeParser;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;
using DevExpress.Docs;
using System.IO;
using static K3Daten.TranslationStrings;
using DevExpress.Utils;


namespace K3Daten
{
    public static partial class procHelper
    {
        /// <summary>
        /// Returns one row per distinct enrolment projection, so a participant listed with
        /// different flags or course numbers in the range yields several rows.
        /// </summary>
        public static List<DataRepresentationParticipantslist> dtMapDistinctTeilnehmerDatumBookingMaske(Guid guid, DateTime start, DateTime end, Session ses)
        {
            // DateTime.MinValue lies below the earliest value SQL Server's datetime type can hold,
            // so an open start is replaced by 1 January 1753. Later code tests for this date to
            // recognise an unrestricted start.
            if (start == DateTime.MinValue)
                start = DateTime.Parse("01.01.1753");

            // Enrolments are read through a new UnitOfWork on the caller's data layer, while
            // tariffs below go through the caller's session itself.
            XPQuery<tblNMKurseTeilnehmer> nmKurseTeilnehmer = new XPQuery<tblNMKurseTeilnehmer>(new UnitOfWork(ses.DataLayer));
            XPQuery<tblTarifeTeilnehmer> tblTarifeTeilnehmer = new XPQuery<tblTarifeTeilnehmer>(ses);

            // The hh format is the 12-hour clock, so these timing stamps carry no AM/PM marker.
            Console.WriteLine($"List Load before all load {DateTime.Now.ToString("hh:mm:ss.fff")}");

            // This query is deferred: it runs once for the id list below and again in the main
            // loop. Both ends of the range are inclusive and are compared with the timeline's
            // StartTime.
            var tblTarifeTeilnehmerQ = nmKurseTeilnehmer.Where(c => c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guid && (c.RefIDtblKursTimeline.StartTime >= start && c.RefIDtblKursTimeline.StartTime <= end)).Select(c => new
            {
                c.RefIDtblTeilnehmer,
                c.Teilnehmer,
                c.Teamleiter,
                c.CoTrainer,
                c.Unentschlossen,
                c.WarteListe,
                c.Assistent,
                c.Nachholer,
                c.NachtraeglicheRechnungslegung,
                Kursnummer = c.RefIDtblKursTimeline.Kursnummer
            }).Distinct();

            // The participants found in the range bound the grouping query below, where Contains
            // is translated into an IN list.
            List<tblTeilnehmer> ids = tblTarifeTeilnehmerQ.Select(c => c.RefIDtblTeilnehmer).ToList();

            string vy = $"List Load step 1 {DateTime.Now.ToString("hh:mm:ss.fff")}";
            Console.WriteLine(vy);

            // Unlike the query above, this one has no date filter: for each participant it takes
            // the highest enrolment id across all timelines of the course. Example: enrolments 40
            // and 57 for TNID 9 give gu 57 and tn 9.
            var dtQgroup = from c in nmKurseTeilnehmer.Where(c => ids.Contains(c.RefIDtblTeilnehmer) && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guid)
                           group c by c.RefIDtblTeilnehmer.TNID into g
                           select new { gu = g.Max(x => x.AutoIDNMKursTeilnehmer), tn = g.Max(x => x.RefIDtblTeilnehmer.TNID) };

            var dtQ = dtQgroup.ToList();

            string vx = $"List Load step 2 {DateTime.Now.ToString("hh:mm:ss.fff")}";
            Console.WriteLine(vx);
            List<tblTarifeTeilnehmer> gebuchteTarife;
            // After the start has been adjusted it can no longer be MinValue, so this branch is
            // taken exactly for an open start and then keeps expired tariffs; otherwise only
            // tariffs with Expired == false remain. Both filters drop tariffs with no booking note
            // or with a note marking a cancellation.
            if (start == DateTime.MinValue || start == DateTime.Parse("01.01.1753"))
                gebuchteTarife = tblTarifeTeilnehmer.Where(c => c.GuidIDFromCourse.GuidKursID == guid && c.Buchungsvermerk != null && !c.Buchungsvermerk.Contains(" Kursbuchung annuliert") && !c.Buchungsvermerk.Contains("Kursstorno")).ToList();
            else
                gebuchteTarife = tblTarifeTeilnehmer.Where(c => c.GuidIDFromCourse.GuidKursID == guid && c.Expired == false && c.Buchungsvermerk != null && !c.Buchungsvermerk.Contains(" Kursbuchung annuliert") && !c.Buchungsvermerk.Contains("Kursstorno")).ToList();

            List<DataRepresentationParticipantslist> returnList = new List<DataRepresentationParticipantslist>();

            string vr = $"List Load step 3 {DateTime.Now.ToString("hh:mm:ss.fff")}";
            Console.WriteLine(vr);

            foreach (tblTarifeTeilnehmer tar in gebuchteTarife)
            {
                // Tariffs without a participant are only logged, not removed. They then match
                // enrolments whose participant reference is null. A null orderer is logged
                // without its id.
                if (tar.RefToTeilnehmer == null)
                {
                    WriteFile(Path.Combine(HelperClassStreamHelper.AssemblyDirectory, "MissingBookingData.txt"),
                   tar.AutoIDNMTeilnehmerTarife.ToString() + " - " + tar.Besteller?.TNID.ToString());
                    Console.WriteLine(tar.AutoIDNMTeilnehmerTarife.ToString() + " - " + tar.Besteller?.TNID.ToString());
                }
            }

            #region Buchungsvermerk
            // A second UnitOfWork reads only the id and booking note of every tariff of the
            // course, including those filtered out above. This list later supplies each row's
            // Buchungsvermerk.
            XPQuery<tblTarifeTeilnehmer> tarifeTeilnehmerQ = new XPQuery<tblTarifeTeilnehmer>(new UnitOfWork(ses.DataLayer));

            var tarifeTeilnehmerBase = tarifeTeilnehmerQ.Where(c => c.GuidIDFromCourse.GuidKursID == guid).Select(c => new { c.AutoIDNMTeilnehmerTarife, c.Buchungsvermerk });

            var gebuchteTarifeBase = tarifeTeilnehmerBase.ToList();
            #endregion

            // Collects the enrolment id assigned to each built row, so the final pass fetches
            // booking notes for exactly those enrolments.
            List<int> IdsFromNMTableWaitingList = new List<int>();

            string v = $"List Load before {DateTime.Now.ToString("hh:mm:ss.fff")}";
            Console.WriteLine(v);
            foreach (var tn in tblTarifeTeilnehmerQ)
            {
                try
                {
                    string z = $"listload entries: {DateTime.Now.ToString("hh:mm:ss.fff")}";
                    Console.WriteLine(z);
                    // Matches by TNID in memory and takes the first tariff in list order. A null
                    // participant on both sides also matches, since null equals null.
                    tblTarifeTeilnehmer t = gebuchteTarife.Where(b => b.RefToTeilnehmer?.TNID == tn.RefIDtblTeilnehmer?.TNID).FirstOrDefault();
                    DataRepresentationParticipantslist item = new DataRepresentationParticipantslist();

                    item.GuidKursID = guid.ToString();
                    item.Anrede = tn.RefIDtblTeilnehmer.Anrede;
                    item.Nachname = tn.RefIDtblTeilnehmer.Nachname;
                    item.Vorname = tn.RefIDtblTeilnehmer.Vorname;
                    item.Teamleiter = tn.Teamleiter;
                    // Team leaders without a surname are shown under their display name.
                    if (item.Teamleiter && string.IsNullOrEmpty(item.Nachname))
                        item.Nachname = tn.RefIDtblTeilnehmer.DisplayName;
                    item.SortNR = 0;
                    item.WarteListe = tn.WarteListe;
                    item.Teilnehmer = tn.Teilnehmer;
                    item.Assistent = tn.Assistent;
                    item.Unentschlossen = tn.Unentschlossen;
                    item.TNID = tn.RefIDtblTeilnehmer.TNID;
                    item.Birthday = item.birthday = tn.RefIDtblTeilnehmer.Birthday;
                    item.globaleWarteliste = false;
                    item.Nachholer = tn.Nachholer;
                    item.CoTeamleiter = tn.CoTrainer;



                    // Without a matching tariff the row keeps the enrolment data, its booking
                    // fields are reset, and the language comes from the participant.
                    if (t != null)
                    {
                        if (t.gebuchteTarifeDesTeilnehmerCashTermine.Count > 0)
                        {
                            // Only the first cash term's voucher code is used.
                            item.VoucherCode = t.gebuchteTarifeDesTeilnehmerCashTermine.FirstOrDefault().VoucherCodeUsedForThatInvoice;
                        }

                        item.bestanden = t.passFailTest;
                        item.CustomerLanguage = t.CustomerLanguage;
                        item.Description = t.RefIDToTarif.Description;
                        item.Buchungsvermerk = t.Buchungsvermerk;
                        // Replaces the note just set with the one read through the separate unit
                        // of work; if no entry has this id, the note becomes null.
                        item.Buchungsvermerk = gebuchteTarifeBase.Where(x => x.AutoIDNMTeilnehmerTarife == t.AutoIDNMTeilnehmerTarife)?.FirstOrDefault()?.Buchungsvermerk;
                        if (t.documentGenerated | t.anmeldungGenerated)
                            item.BestaetigungBrief = true;
                        else
                            item.BestaetigungBrief = false;
                        // Team leader rows keep AutoIDNMTeilnehmerTarife at its default.
                        if (!tn.Teamleiter)
                            item.AutoIDNMTeilnehmerTarife = t.AutoIDNMTeilnehmerTarife;
                        item.Kursgruppenbildung = t.KursGruppenBildung;

                        if (t.EWVInformation != null)
                        {
                            item.ticketErzeugt = true;
                        }
                        else
                            item.ticketErzeugt = false;

                        if (t.Applicant != null)
                        {
                            item.ApplicantName = t.Applicant.DisplayName;
                        }
                        item.Certificate = t.CertificateGenerated;
                        item.Contract = t;
                        item.LastPaidInvoice = t.LastPaidInvoice;
                        item.LastUnpaidInvoice = t.LastUnpaidInvoice;

                        // A settlement reference overrides the description with that of the
                        // referenced tariff.
                        if (t.VerrechnungsID != null)
                        {
                            item.Description = t.VerrechnungsID.RefIDToTarif.Description;
                        }
                    }
                    else
                    {
                        item.Description = string.Empty;
                        item.Buchungsvermerk = string.Empty;
                        item.BestaetigungBrief = false;
                        item.AutoIDNMTeilnehmerTarife = 0;
                        item.Kursgruppenbildung = 0;
                        item.ticketErzeugt = false;
                        item.CustomerLanguage = tn.RefIDtblTeilnehmer.CustomerLanguage;
                        // A missing tariff is logged only for rows flagged as Teilnehmer, as TNID
                        // and course number.
                        if (tn.Teilnehmer)
                            WriteFile(Path.Combine(HelperClassStreamHelper.AssemblyDirectory, "MissingBookingData.txt"), tn.RefIDtblTeilnehmer.TNID.ToString() + " " + tn.Kursnummer);
                    }
                    // Any exception while reading Reference yields 0 instead of dropping the row.
                    try
                    {
                        if (tn.RefIDtblTeilnehmer != null && tn.RefIDtblTeilnehmer.Reference > 0)
                            item.Reference = tn.RefIDtblTeilnehmer.Reference;
                        else
                            item.Reference = 0;
                    }
                    catch
                    {
                        item.Reference = 0;
                    }
                    if (tn.RefIDtblTeilnehmer != null && tn.RefIDtblTeilnehmer.GroupIndex > 0)
                        item.GroupIndex = tn.RefIDtblTeilnehmer.GroupIndex;
                    else
                    {
                        item.GroupIndex = 0;
                    }

                    // dtQ holds at most one entry per TNID, so this picks its gu. Max on an empty
                    // sequence throws InvalidOperationException, which the outer catch turns into
                    // a log line and a skipped row.
                    int iWithTeamLeader = dtQ.Where(d => d.tn == tn.RefIDtblTeilnehmer.TNID).Select(c => c.gu).Max();
                    item.IDNMTable = iWithTeamLeader;
                    IdsFromNMTableWaitingList.Add(iWithTeamLeader);
                    item.NachtraeglicheRechnungslegung = tn.NachtraeglicheRechnungslegung;
                    item.Charkateristika = tn.RefIDtblTeilnehmer.MultiplikatorBeschreibung;
                    item.VorgestellterTitel = tn.RefIDtblTeilnehmer.Titels;
                    item.NachgestellterTitel = tn.RefIDtblTeilnehmer.TitelsBehindTheName;
                    returnList.Add(item);
                }
                catch (Exception)
                {
                    // A failed row is logged with TNID and course number and left out of the
                    // result, and the loop goes on with the next entry.
                    WriteFile(Path.Combine(HelperClassStreamHelper.AssemblyDirectory, "MissingBookingData.txt"), tn.RefIDtblTeilnehmer.TNID.ToString() + " " + tn.Kursnummer);
                    Console.WriteLine(tn.RefIDtblTeilnehmer.TNID.ToString() + " " + tn.Kursnummer);
                }
            }

            // Only enrolments with a non-empty note from booking are read, and the collected id
            // list becomes an IN condition.
            var nmKurseTeilnehmers = nmKurseTeilnehmer.Where(c => IdsFromNMTableWaitingList.Contains(c.AutoIDNMKursTeilnehmer) && !string.IsNullOrEmpty(c.UniqueNoteFromBooking));
            foreach (var nm in nmKurseTeilnehmers)
            {
                // Several rows can share one IDNMTable, and only the first of them receives the
                // note, which replaces both Vermerk and the Buchungsvermerk set earlier.
                DataRepresentationParticipantslist i = returnList.Where(x => x.IDNMTable == nm.AutoIDNMKursTeilnehmer).FirstOrDefault();
                if (i != null)
                    i.Vermerk = i.Buchungsvermerk = nm.UniqueNoteFromBooking;

            }

            return returnList;
        }

        public static void WriteFile(string sFilename, string sLines)
        {
            // Appends one line with a CRLF ending and creates the file if it does not exist. Each
            // call opens and closes the file.
            File.AppendAllText(sFilename, sLines + "\r\n");
        }

        public static void ChangeAbrechnungsstatus(List<tblNMKurseTeilnehmer> list)
        {
            // Marks each enrolment for later invoicing and saves it at once through its own
            // session; an empty list changes nothing.
            foreach (tblNMKurseTeilnehmer nm in list)
            {

                nm.NachtraeglicheRechnungslegung = true;
                nm.Save();
            }
        }

        public static DataTable dtMapDistinctTeilnehmerOhneTeamleiter(Guid guid)
        {
            // Without a session argument the XPO default session is used, and the range from
            // MinValue to MaxValue stands for an unrestricted period.
            return dtMapDistinctTeilnehmerOhneTeamleiterMitDatum(guid, DateTime.MinValue, DateTime.MaxValue, XpoDefault.Session);
        }
        public static DataTable dtMapDistinctTeilnehmerOhneTeamleiter(Guid guid, Session ses)
        {
            return dtMapDistinctTeilnehmerOhneTeamleiterMitDatum(guid, DateTime.MinValue, DateTime.MaxValue, ses);

        }
        public static DataTable dtMapDistinctTeilnehmerOhneTeamleiterMitDatum(Guid guid, DateTime start, DateTime end)
        {
            // Date-limited variant that runs on the XPO default session.
            return dtMapDistinctTeilnehmerOhneTeamleiterMitDatum(guid, start, end, XpoDefault.Session);
        }
    }
}
