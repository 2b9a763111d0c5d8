/*
 * Static helpers for course, participant, document and cash-entry data, built on XPO sessions, a
 * shared in-memory cache of cash-entry wrappers and raw SQL. Generated documents are copied to a
 * participant's superior in a separate session, and that work can run on a background task. Cash
 * entries are reloaded from the database and copied into their matching cached wrappers, and the
 * invoice and credit totals and counts are then summed from that cached wrapper list, so the list
 * must be loaded first. Other helpers check that a short URL is free across three tables, work out
 * the open amount of an invoice from its entries and payments, count the people booked on a course
 * by role, and run fixed SQL queries that return raw result sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.XtraEditors;
using K3Daten.Data;
using K3DBAL;
using Login;

namespace K3Daten
{
    public static partial class procHelper
    {
        /// <summary>
        /// Static, so a single product list is shared by every caller in the process, and it stays
        /// null until something assigns it.
        /// </summary>
        public static List<tblProducts> internalProductList;
        
        /// <summary>
        /// Runs the synchronous copy on a thread-pool thread and awaits it, so any exception from
        /// the copy reaches the awaiting caller.
        /// </summary>
        public static async System.Threading.Tasks.Task SaveDocToSuperior(centralGeneratedDocuments docToCopy)
        {
            await System.Threading.Tasks.Task.Run(() => SaveDokToSuperior(docToCopy));
        }
        
        /// <summary>
        /// Copies a generated document to the superior or parent of its owning participant and
        /// saves the copy there. The work uses a new session on the source document's data layer,
        /// so the copy is created and saved apart from the source document's own session.
        /// </summary>
        public static void SaveDokToSuperior(centralGeneratedDocuments docToCopy)
        {
            // Documents with no owning participant are left alone and nothing is copied.
            if (docToCopy.RefTotblTeilnehmerGD != null)
            {
                var newSession = new Session(docToCopy.Session.DataLayer);
                // Loads the participant again by key in the new session, so the participant, its
                // superior and the copy all belong to the same session.
                var currentTeilnehmer = newSession.GetObjectByKey<tblTeilnehmer>(docToCopy.RefTotblTeilnehmerGD.TNID);
                
                var  superiorOrParent = currentTeilnehmer.GetSuperiorOrParent();
                
                // Stops when there is no superior, or when the lookup returns the participant
                // itself, so a document is never copied back onto its own owner.
                if (superiorOrParent != null && superiorOrParent.TNID != currentTeilnehmer.TNID)
                {
                    //Check if doc with doc Name is already there. Should not happen. But....
                    if (superiorOrParent.TeilnehmerGeneratedDocuments.Where(x => x.DocName == docToCopy.DocName).Count() == 0)
                    { 
                        // Creates the copy in the new session. A null result means nothing was
                        // created, and then nothing is saved.
                        var newDocument = dbMaps.centralGeneratedDocumentsWriteNew(docToCopy,newSession,newSession,true,true);

                        if (newDocument != null)
                        {
                            // Gives the copy its own identifier, so it does not share the source
                            // document's repGuid.
                            newDocument.repGuid = HelperClassStreamHelper.getGuid();
                            // Moves the copy to the superior before saving, so it is stored under
                            // the superior and not the original participant.
                            newDocument.RefTotblTeilnehmerGD = superiorOrParent;
                            newDocument.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the record behind a wrapper from the database and copies the fresh values into
        /// that wrapper. A null wrapper is ignored, but the wrapper's Datensatz must not be null.
        /// </summary>
        public static void reloadCashtermin(cashTermineWrapper wrapper)
        {
            if (wrapper == null) return;

            var ses = wrapper.Datensatz.Session;
            ses.Reload(wrapper.Datensatz);

            CashLoaders.updateCashTerminToWrapper(wrapper, wrapper.Datensatz);
        }

        /// <summary>
        /// Reloads a single cash record and, if the shared cache holds a wrapper for it, refreshes
        /// that wrapper as well. A record that is not cached is only reloaded.
        /// </summary>
        public static void reloadCashtermin(tblCashTermine cashTermin)
        {
            if (cashTermin == null) return;

            var ses = cashTermin.Session;

            ses.Reload(cashTermin);

            //check if in wrapper list:
            var q = CashLoaders.Instance().cashWrapperList.Where(c => c.AutoIDKursDates == cashTermin.AutoIDCashTermin);
            // A wrapper matches when its AutoIDKursDates equals the record's AutoIDCashTermin, and
            // only the first match is updated.
            var cashTerminToWrapper = q.FirstOrDefault();
            if (cashTerminToWrapper != null) CashLoaders.updateCashTerminToWrapper(cashTerminToWrapper, cashTermin);
        }

        /// <summary>
        /// Sums the cached wrappers that carry this credit-note number. With amounts of 50.00 and
        /// 20.00 (the second devalued) the result is 70.00, and it is 0 when no wrapper matches.
        /// </summary>
        public static decimal getTotalAmountOfRePayments(int gutschriftsnummer)
        {
            decimal result;
            //calc number:

            var sums = CashLoaders.Instance().cashWrapperList.Where(c => c.GroupForGutschrift == gutschriftsnummer);

            result = 0m;

            foreach (var item in sums)
            {
                //include all results, also if it is a cash termin which is entwertet. This is
                //to get the dates and pricing for generating a new Teilnahmebescheinigung.
                result += item.CashBetrag;
            }

            return result;
        }

        /// <summary>
        /// Adds up only the non-devalued parts of an invoice from the cached list. For parts of
        /// 100, 40 and 25 (the 25 devalued) it returns 140.
        /// </summary>
        public static decimal getTotalAmountOfInvoice(int invoiceNumber)
        {
            decimal result;
            //calc number:

            var sums = CashLoaders.Instance().cashWrapperList.Where(c => c.GroupForSummaryInt == invoiceNumber && c.entwertet == false);

            result = 0m;

            foreach (var item in sums)
            {
                result += item.CashBetrag;
            }

            return result;
        }

        /// <summary>
        /// Returns the complement of the total above, the devalued parts only, which is 25 in the
        /// same example. Added together, the two methods give the sum of every cached part of the
        /// invoice.
        /// </summary>
        public static decimal getTotalAmountOfInvoiceEntwertet(int invoiceNumber)
        {
            decimal result;
            //calc number:

            var sums = CashLoaders.Instance().cashWrapperList.Where(c => c.GroupForSummaryInt == invoiceNumber && c.entwertet == true);

            result = 0m;

            foreach (var item in sums)
            {
                result += item.CashBetrag;
            }

            return result;
        }

        /// <summary>
        /// Counts the non-devalued cached parts of an invoice. Added to the count of devalued
        /// parts, it gives the number of all cached parts of the invoice.
        /// </summary>
        public static int getTotalCountOfInvoiceParts(int invoiceNumber)
        {
            //calc number:

            var sums = CashLoaders.Instance().cashWrapperList.Where(c => c.GroupForSummaryInt == invoiceNumber && c.entwertet == false).Count();

            return sums;
        }

        /// <summary>
        /// Counts only the devalued cached parts of the invoice, using the same grouping as the
        /// count above.
        /// </summary>
        public static int getTotalCountOfInvoicePartsEntwertet(int invoiceNumber)
        {
            //calc number:

            var sums = CashLoaders.Instance().cashWrapperList.Where(c => c.GroupForSummaryInt == invoiceNumber && c.entwertet == true).Count();

            return sums;
        }

        /// <summary>
        /// Rounds each part to two places before adding, which can differ from rounding the total
        /// once. Math.Round on a decimal rounds midpoints to even, so parts of 10.005 and 10.005
        /// become 10.00 each and give 20.00, while their raw sum is 20.010.
        /// </summary>
        public static decimal getTotalAmountOfInvoiceWithRoundedValues(int invoiceNumber)
        {
            decimal result;
            //calc number:

            var sums = CashLoaders.Instance().cashWrapperList.Where(c => c.GroupForSummaryInt == invoiceNumber);
            
            result = 0m;
            
            foreach (var item in sums)
            {
                //include all results, also if it is a cash termin which is entwertet. This is
                //to get the dates and pricing for generating a new Teilnahmebescheinigung.
                result += Math.Round(item.CashBetrag, 2);
            }
           
            return result;
        }
        
        /// <summary>
        /// Returns true when the short URL is free and false as soon as a course pool, product or
        /// membership record already uses it. These are checked in that order, and a null or empty
        /// URL counts as free. Only in the table named by source is the record being edited
        /// excluded, so it does not clash with itself. A match in any other table is always a
        /// conflict.
        /// </summary>
        public static bool checkShortUrls(string ShortUrl, Session ses, SourceShortURL source, string repGuid)
        {
            if (string.IsNullOrEmpty(ShortUrl)) return true;
            
            XPQuery<tblKursPool> userQuery = new XPQuery<tblKursPool>(ses);

            // For course pools, the record being edited is recognised by repGuid.
            if (source == SourceShortURL.Kurspool)
            {
                var result = userQuery.Where(c => c.ShortURLName == ShortUrl && c.repGuid != repGuid).FirstOrDefault();
                
                if (result != null) return false;
            }
            else
            {
                var result = userQuery.Where(c => c.ShortURLName == ShortUrl).FirstOrDefault();

                if (result != null) return false;
            }


            var userQuery2 = new XPQuery<tblProducts>(ses);

            if (source == SourceShortURL.Products)
            {
                // For products, the record's numeric ID is compared as text with repGuid, so the
                // caller must pass the product ID as a string. For example, when editing product 7
                // with repGuid "7", product 7 is ignored, but a course pool using the same URL
                // still returns false.
                var result = userQuery2.Where(c => c.ShortURLName == ShortUrl && c.ID.ToString()!= repGuid).FirstOrDefault();

                if (result != null) return false;
            }
            else
            {
                var result = userQuery2.Where(c => c.ShortURLName == ShortUrl).FirstOrDefault();

                if (result != null) return false;
            }
          
            var userQuery3 = new XPQuery<tblMitgliedschaft>(ses);

            // For memberships, the record being edited is recognised by repGuid.
            if (source == SourceShortURL.Mitgliedschaft)
            {
                var result = userQuery3.Where(c => c.ShortURLName == ShortUrl && c.repGuid != repGuid).FirstOrDefault();

                if (result != null) return false;
            }
            else
            {
                var result = userQuery3.Where(c => c.ShortURLName == ShortUrl).FirstOrDefault();

                if (result != null) return false;
            }

            return true;
        }

        /// <summary>
        /// Works out what is still open on an invoice. It uses the invoice's entries at reminder
        /// level 0 together with the entries that refer back to them through UrsprungsrechungsID.
        /// From these it takes the invoice total, the amount already covered by processed entries
        /// and the payments recorded on unprocessed entries.
        /// </summary>
        public static decimal GetOpenAmountOfSpecificInvoice(int Invoice, Session ses)
        {
            decimal openAmount;

            openAmount = 0;
            List<tblCashTermine> postenList = new List<tblCashTermine>();

            XPQuery<tblCashTermine> userQuery = new XPQuery<tblCashTermine>(ses);

            var query = userQuery
                .Where(c => c.GroupForSummaryInt == Invoice && c.Mahnstufe == 0);
 
            // Materialises the IDs first, so the second query can filter on them with Contains.
            var relatedAutoIds = query.Select(x => x.AutoIDCashTermin).ToList();

            var query2 = userQuery
                .Where(c => relatedAutoIds.Contains(c.UrsprungsrechungsID) && c.Mahnstufe == 0);

            // An item matching both queries is added only once, so it is counted once in every sum
            // below.
            postenList.AddRange(query.ToList());
            postenList.AddRange(query2.ToList().Where(x => !relatedAutoIds.Contains(x.AutoIDCashTermin)));

            //get the value of the invoices:
            decimal value = postenList.Where(x => x.isProcessedCashTermine)
                .Sum(x => x.getCashBetragPerType);

            decimal res = postenList.Where(x => !x.isProcessedCashTermine)
                .Sum(x => x.getCashBetragPerType);

            // Sums the entries that belong to a credit note, which are added back onto a printed
            // total further down.
            decimal reversedAmount = postenList.Where(x => x.GroupForGutschrift > 0)
                .Sum(x => x.getCashBetragPerType);

            //get the amount paid on invoices:
            decimal amount = postenList.Where(x => x.GroupForSummaryInt > 0).FirstOrDefault()
                ?.getValuesfromInvoicePrintig()
                .InvoiceValueCollection.Where(z => z.LineType == InvoiceTotalValuesOnDocument.lineType.total).Sum(y => y.BruttoValue) ?? 0m;

            // When no entry has an invoice number, or the printed totals add up to zero, the total
            // is the sum of all collected entries. Otherwise the printed gross total is used, plus
            // the credited amounts.
            if (amount == decimal.Zero) amount = postenList.Sum(x => x.getCashBetragPerType);
            else amount += reversedAmount;
            
            decimal paymentpaid = 0;

            // Only unprocessed entries contribute payments, because processed entries are already
            // counted in value.
            foreach (var item in postenList)
            {
                if (!item.isProcessedCashTermine) paymentpaid += item.getPaymentAmountPaidValue;
            }

            //get the open amount:
            openAmount = amount - (value + paymentpaid);

            // Open amount is the total minus processed value and payments. For a printed total of
            // 119, no credits, no processed entries and a payment of 50, it is 119 - (0 + 50) =
            // 69.
            return openAmount;
        }

        /// <summary>
        /// Returns the first payer in the participant's group, matched on GroupIndexRepGuid. This
        /// can be the participant itself if it is marked as payer. A null participant returns null,
        /// and an empty group key matches nobody.
        /// </summary>
        public static tblTeilnehmer getSuperiorOrCompany(tblTeilnehmer teilnehmer, Session ses)
        {
            tblTeilnehmer result = null;

            if (teilnehmer == null) return result;

            XPQuery<tblTeilnehmer> userQuery = new XPQuery<tblTeilnehmer>(ses);

            result = userQuery
                .Where(c => !String.IsNullOrEmpty( teilnehmer.GroupIndexRepGuid) && c.GroupIndexRepGuid == teilnehmer.GroupIndexRepGuid && c.Payer == true).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Returns a deferred query of every document owned by the participant with this TNID. It
        /// runs each time it is enumerated, so the session must still be usable at that point.
        /// </summary>
        public static IEnumerable<centralGeneratedDocuments> GetDocHistory(int id, Session ses)
        {
            XPQuery<centralGeneratedDocuments> userQuery = new XPQuery<centralGeneratedDocuments>(ses);

            var result = userQuery.Where(c => c.RefTotblTeilnehmerGD.TNID == id);

            return result;
        }

        /// <summary>
        /// Returns the document with this central storage ID, or null when there is none.
        /// </summary>
        public static centralGeneratedDocuments GetDocument(int id, Session ses)
        {
            XPQuery<centralGeneratedDocuments> userQuery = new XPQuery<centralGeneratedDocuments>(ses);

            var result = userQuery.Where(c => c.centralStorageID == id).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Counts with the default XPO session. Errors give 0, so 0 can mean either that nobody is
        /// on the waiting list or that the query failed.
        /// </summary>
        public static int belegteKursPlaetzeWarteListe(System.Guid guid)
        {
            try
            {
                return belegteKursPlaetzeWarteListe(guid, XpoDefault.Session);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Counts distinct people on the waiting list, matching on the course GUID of the booking
        /// itself rather than through the course date. Someone booked on three dates counts once,
        /// so persons A (3 dates) and B (1 date) give 2. Any exception gives 0.
        /// </summary>
        public static int belegteKursPlaetzeWarteListe(System.Guid guid, Session ses)
        {
            XPQuery<tblNMKurseTeilnehmer> lines;

            var erg = 0;

            try
            {
                lines = new XPQuery<tblNMKurseTeilnehmer>(ses);

                var res1 = from c in lines where ((c.GuidIDKurs == guid && c.WarteListe == true)) select c;

                IEnumerable<tblNMKurseTeilnehmer> res2 = res1.Distinct();

                var myCount = res2.Select(x => x.RefIDtblTeilnehmer).Distinct().Count();
                erg = myCount;
            }
            catch
            {
                erg = 0;
            }
            return erg;
        }

        /// <summary>
        /// Counts with the default XPO session and returns 0 on any error.
        /// </summary>
        public static int belegteKursPlaetzeMitInteressenten(System.Guid guid)
        {
            try
            {
                return belegteKursPlaetzeMitInteressenten(guid, XpoDefault.Session);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Counts distinct people booked on any date of the course, leaving out only team leaders.
        /// Participant, undecided and waiting-list flags are not checked, so every non-leader
        /// booking counts.
        /// </summary>
        public static int belegteKursPlaetzeMitInteressenten(System.Guid guid, Session ses)
        {
            XPQuery<tblNMKurseTeilnehmer> lines;

            var erg = 0;

            try
            {
                lines = new XPQuery<tblNMKurseTeilnehmer>(ses);

                var res1 = from c in lines where c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guid && c.Teamleiter == false
                           select c;

                IEnumerable<tblNMKurseTeilnehmer> res2 = res1.Distinct();

                var myCount = res2.Select(x => x.RefIDtblTeilnehmer).Distinct().Count();
                erg = myCount;
            }
            catch
            {
                erg = 0;
            }
            return erg;
        }

        /// <summary>
        /// Counts with the default XPO session and returns 0 on any error.
        /// </summary>
        public static int belegteKursPlaetzeInteressenten(System.Guid guid)
        {
            try
            {
                return belegteKursPlaetzeInteressenten(guid, XpoDefault.Session);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Counts distinct people marked as undecided on any date of the course, counting each
        /// person once however many dates they hold.
        /// </summary>
        public static int belegteKursPlaetzeInteressenten(System.Guid guid, Session ses)
        {
            XPQuery<tblNMKurseTeilnehmer> lines;

            int erg;

            try
            {
                lines = new XPQuery<tblNMKurseTeilnehmer>(ses);

                var res1 = from c in lines where ((c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guid && c.Unentschlossen == true)) select c;

                IEnumerable<tblNMKurseTeilnehmer> res2 = res1.Distinct();

                int myCount = res2.Select(x => x.RefIDtblTeilnehmer).Distinct().Count();
                erg = myCount;
            }
            catch
            {
                erg = 0;
            }

            return erg;
        }

        public static string getKursleiterBezeichnungGenderOrientiert(tblKursTimelineMainEntry main)
        {
            List<int> resultList =  CourseleaderHelpers.getCourseleaderIDsOfOneCourse(main.GuidKursID, false);
            string result = string.Empty;

            return result;
        }

        /// <summary>
        /// Counts with the default XPO session and returns 0 on any error.
        /// </summary>
        public static int belegteKursPlaetze(System.Guid guid)
        {
            try
            {
                return belegteKursPlaetze(guid, XpoDefault.Session);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Counts distinct confirmed participants across all dates of the course. A person on
        /// several dates counts once, and a failed query gives 0.
        /// </summary>
        public static int belegteKursPlaetze(System.Guid guid, Session ses)
        {
            XPQuery<tblNMKurseTeilnehmer> lines;
            
            int erg;

            try
            {
                lines = new XPQuery<tblNMKurseTeilnehmer>(ses);

                var res1 = from c in lines where ((c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guid && c.Teilnehmer == true)) select c;

                IEnumerable<tblNMKurseTeilnehmer> res2 = res1.Distinct();

                int myCount = res2.Select(x => x.RefIDtblTeilnehmer).Distinct().Count();
                erg = myCount;
            }
            catch
            {
                erg = 0;
            }

            return erg;
        }

        /// <summary>
        /// Same as the confirmed-participant count, but only for dates starting at or after
        /// midnight today. A date at 08:00 today still counts when this is called at 15:00.
        /// </summary>
        public static int belegteKursPlaetzeAbHeute(System.Guid guid, Session ses)
        {
            XPQuery<tblNMKurseTeilnehmer> lines;

            int erg;

            try
            {
                lines = new XPQuery<tblNMKurseTeilnehmer>(ses);

                var dt = DateTime.Today.Date;
                
                var res1 = from c in lines where ((c.RefIDtblKursTimeline.GuidKursID.GuidKursID == guid && c.RefIDtblKursTimeline.StartTime >= dt && c.Teilnehmer == true)) select c; 

                IEnumerable<tblNMKurseTeilnehmer> res2 = res1.Distinct();

                int myCount = res2.Select(x => x.RefIDtblTeilnehmer).Distinct().Count();
                erg = myCount;
            }
            catch
            {
                erg = 0;
            }

            return erg;
        }

        /// <summary>
        /// Runs the named stored procedure on the given session and hands back its raw result sets.
        /// </summary>
        public static SelectedData getqryCountRENumb(Session session)
        {
            return session.ExecuteSproc("qryCountAnwesenheitAbwesenheit");
        }

        /// <summary>
        /// Per participant, course and tariff, counts attended bookings that have not yet been
        /// settled by tariff or certificate, only for courses that monitor attendance. Both count
        /// columns count the same field. Because the WHERE clause tests booking columns, tariffs
        /// without a matching booking drop out even though the join is a left outer join.
        /// </summary>
        public static SelectedData getqryCountAnwesenheitAbwesenheit(Session session)
        {
            return  session.ExecuteQuery(@"SELECT DISTINCT
                                                      tblNMKurseTeilnehmer.RefIDtblTeilnehmer,
                                                      count(tblNMKurseTeilnehmer.Anwesend) AS Anwesend,
                                                      count(tblNMKurseTeilnehmer.Anwesend) AS Anwesend1,
                                                      tblTeilnehmer.Anrede,
                                                      tblTeilnehmer.Vorname,
                                                      tblTeilnehmer.Nachname,
                                                      tblNMKurseTeilnehmer.GuidIDKurs,
                                                      tblKursPool.BenoetigteZertifikatsTage,
                                                      tblTarifeTeilnehmer.AutoIDNMTeilnehmerTarife,
                                                      tblTarifeTeilnehmer.Buchungsvermerk
                                                    FROM
                                                      tblTarifeTeilnehmer
                                                      LEFT OUTER JOIN tblNMKurseTeilnehmer ON (tblNMKurseTeilnehmer.GuidIDKurs = tblTarifeTeilnehmer.GuidIDFromCourse)
                                                      AND (tblNMKurseTeilnehmer.RefIDtblTeilnehmer = tblTarifeTeilnehmer.RefToTeilnehmer)
                                                      INNER JOIN tblKursTimeline ON (tblKursTimeline.AutoIDKursDates = tblNMKurseTeilnehmer.RefIDtblKursTimeline)
                                                      INNER JOIN tblKursPool ON (tblKursTimeline.KursIDReftblKursPool = tblKursPool.IDKursPool)
                                                      INNER JOIN tblTeilnehmer ON (tblNMKurseTeilnehmer.RefIDtblTeilnehmer = tblTeilnehmer.TNID)
                                                    WHERE
                                                      (tblKursPool.MonitorTeilnahmeAnzahl = 1) AND
                                                      (tblNMKurseTeilnehmer.mitTarifVerrechnet = 0) AND
                                                      (tblNMKurseTeilnehmer.Teilnehmer = 1) AND
                                                      (tblNMKurseTeilnehmer.Anwesend = 1) AND
                                                      (tblNMKurseTeilnehmer.mitZertifikatAbgerechnet = 0)
                                                    GROUP BY
                                                      tblNMKurseTeilnehmer.RefIDtblTeilnehmer,
                                                      tblTeilnehmer.Anrede,
                                                      tblTeilnehmer.Vorname,
                                                      tblTeilnehmer.Nachname,
                                                      tblNMKurseTeilnehmer.GuidIDKurs,
                                                      tblKursPool.BenoetigteZertifikatsTage,
                                                      tblTarifeTeilnehmer.AutoIDNMTeilnehmerTarife;");

        }
        
        /// <summary>
        /// Counts every booking row per start time for the course GUID. Single quotes in the GUID
        /// are doubled before it is placed inside the SQL string literal.
        /// </summary>
        public static SelectedData getCountAllePersonenPerKursDate(string guid, Session session)
        {
            return session.ExecuteQuery(String.Format("SELECT tblKursTimeline.StartTime, Count(tblNMKurseTeilnehmer.RefIDtblKursTimeline) AS Anzahl FROM tblKursTimeline INNER JOIN tblNMKurseTeilnehmer ON tblKursTimeline.AutoIDKursDates = tblNMKurseTeilnehmer.RefIDtblKursTimeline GROUP BY tblKursTimeline.StartTime, tblKursTimeline.GuidKursID HAVING (((tblKursTimeline.GuidKursID)= '{0}'));", guid?.Replace("'", "''")));
        }
        
        /// <summary>
        /// Same per-date count as the method above, limited to bookings flagged as participant.
        /// </summary>
        public static SelectedData getCountTeilnehmerPerKursDate(string guid, Session session)
        {
            return session.ExecuteQuery(String.Format("SELECT tblKursTimeline.StartTime, Count(tblNMKurseTeilnehmer.RefIDtblKursTimeline) AS Anzahl FROM tblKursTimeline INNER JOIN tblNMKurseTeilnehmer ON tblKursTimeline.AutoIDKursDates = tblNMKurseTeilnehmer.RefIDtblKursTimeline WHERE (((tblNMKurseTeilnehmer.Teilnehmer)=True)) GROUP BY tblKursTimeline.StartTime, tblKursTimeline.GuidKursID HAVING (((tblKursTimeline.GuidKursID)= '{0}'));", guid?.Replace("'", "''")));
        } 
        
        /// <summary>
        /// Lists the contact persons linked to a course location. The text argument is turned into
        /// an integer before the query runs, so non-numeric text throws a FormatException, and a
        /// null string becomes location 0.
        /// </summary>
        public static SelectedData getQryAnsprechpartnerKursort(Session session, string guid)
        {
            return session.ExecuteQuery(String.Format(@"SELECT tblKursstandorte.KursStandortID,
                                                                                         tblKursstandorte.Standortname,
                                                                                         tblTeilnehmer.Anrede,
                                                                                         tblTeilnehmer.Vorname,
                                                                                         tblTeilnehmer.Nachname,
                                                                                         tblTeilnehmer.MultiplikatorBeschreibung,
                                                                                         tblTeilnehmer.TNID,
                                                                                         tblNMStandortTeilnehmer.AutoIDNMStandortAnsprechpartner
                                                                                FROM tblTeilnehmer
                                                                                INNER JOIN (tblKursstandorte INNER JOIN tblNMStandortTeilnehmer ON tblKursstandorte.KursStandortID = tblNMStandortTeilnehmer.RefIDtblStandort) 
                                                                                        ON tblTeilnehmer.TNID = tblNMStandortTeilnehmer.RefIDtblTeilnehmer
                                                                                WHERE tblKursstandorte.KursStandortID = {0};", Convert.ToInt32(guid)));
        }
    }
}
