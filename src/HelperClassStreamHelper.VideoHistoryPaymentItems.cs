/*
 * Builds booking-history entries for web display and works out which payment methods apply to a
 * customer, course or tariff. Video history comes from product or order rows. A row without
 * multi-target URLs yields one BookingHistoryForWeb, and a row holding a JSON list of PDFDetails
 * yields one entry per list element. A running counter i supplies each entry's ID. After the
 * direct rows, channel-set data is appended through GetChannelSetsDatasForHistory, which receives
 * the list built so far and the current counter. Payment lookup takes the receiver's chosen method
 * or the course's or tariff's configured methods, and falls back to global methods flagged as
 * standard and fallback. The async method runs the list overload on a worker task.
 */
using ChannelSets.Data;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using K3Daten;
using K3DBAL;
using K3KVLight;
using KursOrganizer;
using Newtonsoft.Json;
using TranslationsInterOP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Threading.Tasks;
using DevExpress.XtraPrinting.Shape.Native;
using DevExpress.XtraRichEdit.Model;
using static ChannelSets.Data.ChannelSetsData;
using DevExpress.Data.Filtering;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        public static bool CheckCustomerAlreadyOwnsProduct(tblTeilnehmer teilnehmer, tblProducts product, Session ses)
        {
            // Builds a LINQ query over orders in the given session; nothing is read until Count
            // below runs it.
            DevExpress.Xpo.XPQuery<tblOrders> temp = new DevExpress.Xpo.XPQuery<tblOrders>(ses);

            // An order matches when its tariff belongs to the participant (compared by TNID), the
            // tariff's ToDate is today or later (so a tariff ending today still counts), and the
            // order is for the given product.
            var IQcond = from a in temp where (a.TarifReference.RefToTeilnehmer.TNID == teilnehmer.TNID && a.TarifReference.ToDate >= DateTime.Today && a.ProductID == product.ID) select a;

            // Any single matching order is enough to report that the customer owns the product.
            if (IQcond.Count() > 0)
                return true;
            else
                return false;


        }




        /// <summary>
        /// get all online videos of customers as list of YoutubeVideos from channelsets data
        /// </summary>
        /// <param name="participant">Customers list</param>
        /// <param name="session"></param>
        /// <returns></returns>
   


        public static List<BookingHistoryForWeb> GetAllVideosForHistory(tblTeilnehmer participant, tblTarifeTeilnehmer contract, String ChannelSetToSearch, Session session)
        {
            // Collects the entries for this one contract; every entry copies the same contract and
            // participant data and differs only in its product or URL part.
            List<BookingHistoryForWeb> ret = new List<BookingHistoryForWeb>();
            List<String> alreadyProcessedChannelSetsIDs = new List<String>();

            // Selects web-resource products whose ChannelSet is non-empty and contains
            // ChannelSetToSearch.
            DevExpress.Xpo.XPQuery<tblProducts> temp = new DevExpress.Xpo.XPQuery<tblProducts>(session);
            // Contains is a substring test, so a search value "AB" also matches a ChannelSet such
            // as "XABY".
            var IQOnlineRes = from a in temp where a.IsWebRessource && !string.IsNullOrEmpty(a.ChannelSet) && a.ChannelSet.Contains(ChannelSetToSearch) select a;

            // i becomes the ID of each entry in order (0, 1, 2, ...) and is handed on to the
            // channel-set step, so it is shared by both branches below.
            int i = 0;
            int max = IQOnlineRes.Count();
            foreach (var item in IQOnlineRes)
            {
                // A product without MultiTargetUrls maps to exactly one entry built from its own
                // link.
                if (string.IsNullOrEmpty(item.MultiTargetUrls))
                {
                    // The auth URL is LinkToRessource with its last character cut off plus the
                    // product's authentication suffix. A missing ExpiredDate becomes
                    // DateTime.MaxValue. InvoiceGenerated is true as soon as the contract has one
                    // or more cash entries.
                    BookingHistoryForWeb bhf = new BookingHistoryForWeb()
                    {
                        DescriptionLong = item.TextBaustein1,
                        ID = i,
                        Length = item.VideoLength,
                        ProductType = ChannelSetsData.productTypes.video,
                        Titel = item.ProductName,
                        Type = item.Categories,
                        URL = item.LinkToRessource,
                        ProductIDInitialShortCode = item.InternalShortCode,
                        IsFromChannelSet = true,
                        URLWithAuthParameter = item.LinkToRessource.TrimLastCharacter() + item.WebResourseLinkWithAuthentication(),
                        Product = item.Categories,
                        Description = contract.Description,
                        ToDate = item.ExpiredDate.HasValue ? Convert.ToDateTime(item.ExpiredDate) : DateTime.MaxValue,
                        RefToTeilnehmer = participant.TNID,
                        CustomerName = participant.DisplayNameFullTitels,
                        AutoIDNMTeilnehmerTarife = contract.AutoIDNMTeilnehmerTarife,
                        BestaetigungBrief1 = contract.anmeldungGenerated,
                        InvoiceGenerated = (contract.gebuchteTarifeDesTeilnehmerCashTermine.Count == 0 ? false : true),
                        InternalNote = contract.InternalNote,
                        LastPaidInvoice = contract.LastPaidInvoice,
                        LastUnpaidInvoice = contract.LastUnpaidInvoice,
                        Expired = contract.Expired,
                    };

                    // Storno is set only when the booking note contains one of the two
                    // cancellation phrases and the contract is also expired. The first phrase
                    // starts with a space, so it matches only where the text is preceded by a
                    // space.
                    if (contract.Buchungsvermerk != null && (contract.Buchungsvermerk.Contains(" Kursbuchung annuliert") || contract.Buchungsvermerk.Contains("Kursstorno")) && contract.Expired)
                        bhf.Storno = true;
                    else
                        bhf.Storno = false;
                    // The counter moves on only after the entry took its ID, so the next entry
                    // gets the following number.
                    i++;
                    ret.Add(bhf);
                }
                else
                {
                    List<PDFDetails> pDFDetails = new List<PDFDetails>();
                    // MultiTargetUrls holds a JSON array of PDFDetails; each element describes one
                    // separately reachable target of the same product.
                    List<PDFDetails> temp1 = JsonConvert.DeserializeObject<List<PDFDetails>>(item.MultiTargetUrls);

                    // Every element yields its own entry, so a product with three targets adds
                    // three entries with consecutive IDs.
                    foreach (var multi in temp1)
                    {
                        // Unlike the single-URL case, title and URL come from the element. The
                        // auth part comes from the element's validationCode, called with an empty
                        // first argument and the product ID.
                        BookingHistoryForWeb bhf = new BookingHistoryForWeb()
                        {
                            DescriptionLong = item.TextBaustein1,
                            ID = i,
                            Length = item.VideoLength,
                            ProductType = ChannelSetsData.productTypes.video,
                            ProductIDInitialShortCode = item.InternalShortCode,
                            Titel = multi.Title,
                            Type = item.Categories,
                            IsFromChannelSet = true,
                            URL = multi.URL,
                            URLWithAuthParameter = multi.URL.TrimLastCharacter() + multi.validationCode(string.Empty, item.ID.ToString(), session),
                            Product = item.Categories,
                            Description = contract.Description,
                            ToDate = item.ExpiredDate.HasValue ? Convert.ToDateTime(item.ExpiredDate) : DateTime.MaxValue,
                            RefToTeilnehmer = participant.TNID,
                            CustomerName = participant.DisplayNameFullTitels,
                            AutoIDNMTeilnehmerTarife = contract.AutoIDNMTeilnehmerTarife,
                            BestaetigungBrief1 = contract.anmeldungGenerated,
                            InvoiceGenerated = (contract.gebuchteTarifeDesTeilnehmerCashTermine.Count == 0 ? false : true),
                            InternalNote = contract.InternalNote,
                            LastPaidInvoice = contract.LastPaidInvoice,
                            LastUnpaidInvoice = contract.LastUnpaidInvoice,
                            Expired = contract.Expired,
                        };

                        if (contract.Buchungsvermerk != null && (contract.Buchungsvermerk.Contains(" Kursbuchung annuliert") || contract.Buchungsvermerk.Contains("Kursstorno")) && contract.Expired)
                            bhf.Storno = true;
                        else
                            bhf.Storno = false;
                        i++;
                        ret.Add(bhf);

                    }
                }
            }
            // Appends the channel-set entries for the searched value; the call receives the list
            // built so far and the next unused ID i.
            ret.AddRange(GetChannelSetsDatasForHistory(ChannelSetToSearch, session, string.Empty, contract, ret, i));
            return ret;
        }







        /// <summary>
        /// ermittelt die Zahlungsverfahren für Rechnungsempfänger, Kurs oder Buchungstarif
        /// </summary>
        /// <param name="InvoiceReceiver">Rechnungsempfänger</param>
        /// <param name="pool">Kurse</param>
        /// <param name="tarif">Buchungstarife</param>
        /// <returns></returns>
        public static List<paymentItem> GetPaymentItems(tblTeilnehmer InvoiceReceiver, tblKursPool pool = null, tblMitgliedschaft tarif = null)
        {
            // Filled by at most the branches below; if all of them leave it empty, the global
            // fallback methods are used.
            List<paymentItem> ret = new List<paymentItem>();
            // The receiver's own choice is used only when neither a course nor a tariff is passed.
            if (pool == null && tarif == null && InvoiceReceiver != null)
            {

                // Any exception while reading the chosen payment method is swallowed and leaves
                // the list empty, which sends the call into the fallback below.
                try
                {
                    var tempzahlung = InvoiceReceiver.CustomersChoosenPaymentMethod;
                    if (tempzahlung != null)
                        ret.Add(tempzahlung);
                }
                catch { }
            }

            // Course methods are read only without a receiver. If a receiver and a course are both
            // passed, none of the three branches runs and the fallback decides.
            if (InvoiceReceiver == null && pool != null)
            {
                PaymentMethodList zahlVerf;
                // getPaymentMethods turns the course's paymentMethods value into a
                // PaymentMethodList; its ClientConfiguration entries are the selectable methods.
                zahlVerf = pool.getPaymentMethods(pool.paymentMethods);
                foreach (var item in zahlVerf.ClientConfiguration)
                {
                    Console.WriteLine(item.NameDesZahlverfahrens);
                    ret.Add(item);
                }
            }

            // Not exclusive with the course branch: with a course and a tariff and no receiver,
            // the methods of both are added one after the other.
            if (InvoiceReceiver == null && tarif != null)
            {
                PaymentMethodList zahlVerf;
                zahlVerf = tarif.getPaymentMethods(tarif.paymentMethods);
                foreach (var item in zahlVerf.ClientConfiguration)
                {
                    Console.WriteLine(item.NameDesZahlverfahrens);
                    ret.Add(item);
                }
            }



            if (ret.Count == 0) // 19.11.22: sonst werden nicht die Voreinstellungen aus Zahlungsverfahren/Standardmeldungen in die Rechnungslegung geschrieben -> Ergibt auf Rechnungsmeldungen zahlungsart "null"
            {
                // The session for the fallback is taken from the first non-null argument in the
                // order receiver, course, tariff.
                Session session = null;
                if (InvoiceReceiver != null)
                    session = InvoiceReceiver.Session;
                else if (pool != null)
                    session = pool.Session;
                else if (tarif != null)
                    session = tarif.Session;

                if (session != null)
                {
                    // Only global methods flagged SetAsStandardAndFallbackPayment are added, in
                    // their configured order.
                    var paymentClient = globalPaymentMethods.Instance(session).PaymentClient;
                    foreach (var paymentSelection in paymentClient.ClientConfiguration.Where(x => x.SetAsStandardAndFallbackPayment))
                    {
                        Console.WriteLine(paymentSelection.NameDesZahlverfahrens);
                        ret.Add(paymentSelection);
                    }
                }

                // Reached only when receiver, course and tariff are all null; the XPO default
                // session then serves for the global lookup.
                if (session == null)
                {
                    var paymentClient = globalPaymentMethods.Instance(DevExpress.Xpo.XpoDefault.Session).PaymentClient;
                    foreach (var paymentSelection in paymentClient.ClientConfiguration.Where(x => x.SetAsStandardAndFallbackPayment))
                        ret.Add(paymentSelection);
                }
            }


            // The list can still be empty when no global method carries the fallback flag.
            return ret;
        }


        /// <summary>
        /// gets all possible global payment methods
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static List<paymentItem> GetGlobalPaymentMethods(DevExpress.Xpo.Session session)
        {
            // Holds only the global methods flagged as standard and fallback, not every configured
            // method.
            List<paymentItem> ret = new List<paymentItem>();
            if (ret.Count == 0)
            {
                // A null session returns an empty list; unlike GetPaymentItems there is no switch
                // to the default session.
                if (session != null)
                {
                    var paymentClient = globalPaymentMethods.Instance(session).PaymentClient;
                    foreach (var paymentSelection in paymentClient.ClientConfiguration.Where(x => x.SetAsStandardAndFallbackPayment))
                        ret.Add(paymentSelection);
                }
            }

            return ret;
        }


        /// <summary>
        /// gets the IBAN from a Customer with the Given payment Item
        /// </summary>
        /// <param name="InvoiceReceiver"></param>
        /// <param name="selectedPaymentItem"></param>
        /// <returns></returns>
        public static string GetIBANFromCustomerBySelectedPaymentItem(tblTeilnehmer InvoiceReceiver, paymentItem selectedPaymentItem)
        {
            // Empty string is the result whenever no IBAN applies or none is stored.
            string ret = string.Empty;
            // An IBAN is looked up only for SEPA-based methods or methods that need an account,
            // and only if the customer has at least one bank record.
            if ((selectedPaymentItem.isSEPABased || selectedPaymentItem.KontoRequired) && InvoiceReceiver.TeilnehmerBank.Count > 0)
            {
                // Only the first bank record is used; further accounts of the customer are
                // ignored.
                var bank = InvoiceReceiver.TeilnehmerBank[0];
                if (!string.IsNullOrEmpty(bank.IBANCode))
                {
                    ret = bank.IBANCode;
                }
            }
            return ret;
        }

        /// <summary>
        /// get all online videos of customer as list of YoutubeVideos from channelsets data async
        /// </summary>
        /// <param name="participant">Customers list</param>
        /// <param name="session"></param>
        /// <returns></returns>
        public async static Task<List<BookingHistoryForWeb>> GetAllVideosForHistoryAsync(List<tblTeilnehmer> participant, Session session)
        {
            // Task.Run runs the synchronous list overload on a thread-pool thread.
            // ConfigureAwait(true) resumes on the caller's captured context, such as a UI thread,
            // before the list is returned.
            var returningList = await Task.Run(() => GetAllVideosForHistory(participant, session)).ConfigureAwait(true);
            return returningList;
        }


       
        /// <summary>
        /// get all online videos of customer as list of YoutubeVideos from channelsets data via collection of customers - pretty fast
        /// </summary>
        /// <param name="participant">Customers List</param>
        /// <param name="session"></param>
        /// <returns></returns>   
        public static List<BookingHistoryForWeb> GetAllVideosForHistory(List<tblTeilnehmer> participant, Session session)
        {
            // Gathers entries for several participants at once. Orders of online resources come
            // first, then channel sets from those still-running tariffs that no such order
            // covered.
            List<BookingHistoryForWeb> ret = new List<BookingHistoryForWeb>();
            List<String> alreadyProcessedChannelSetsIDs = new List<String>();

            // Filled by one of the two order queries below; both use the same filters and differ
            // only in the participant key.
            List<tblOrders> tempTarif = null;
            var tempTarifzwei = new List<tblOrders>();
            // Both key lists are projected from the same participant list, one by repGuid and one
            // by TNID.
            var repGuidlist = participant.Select(x => x.repGuid).ToList();
            var teilnehmerIds = participant.Select(x => x.TNID).ToList();
            if (repGuidlist.Count == teilnehmerIds.Count)
            {
                // Criteria: order flagged as online resource, tariff owned by one of the listed
                // participants, tariff not expired. Results are sorted by Id descending, so higher
                // Ids come first.
                var IQ1 = new BinaryOperator("IsOnlineResource", true);
                var IQ2 = new InOperator("TarifReference.RefToTeilnehmer.repGuid", repGuidlist);
                var IQ3 = new BinaryOperator("TarifReference.Expired", false);
                var xpQueryResult1 = new XPCollection<tblOrders>(session, CriteriaOperator.And(IQ1, IQ2, IQ3), new SortProperty("Id", DevExpress.Xpo.DB.SortingDirection.Descending));
                tempTarif = xpQueryResult1.ToList();
            }
            else
            {
                // Same criteria as above, but participants are matched through TNID instead of
                // repGuid.
                var IQ1 = new BinaryOperator("IsOnlineResource", true);
                var IQ2 = new InOperator("TarifReference.RefToTeilnehmer.TNID", teilnehmerIds);
                var IQ3 = new BinaryOperator("TarifReference.Expired", false);
                var xpQueryResult = new XPCollection<tblOrders>(session, CriteriaOperator.And(IQ1, IQ2, IQ3), new SortProperty("Id", DevExpress.Xpo.DB.SortingDirection.Descending));
                tempTarif = xpQueryResult.ToList();
            }


            // Entry ID counter shared by the order entries and the channel-set step at the end.
            int i = 0;

            // Records the repGuid of each tariff reached through a found order, once per tariff,
            // so the channel-set step skips those tariffs.
            alreadyProcessedChannelSetsIDs.AddRange(tempTarif.Select(x => x.TarifReference.repGuid).Distinct().ToList());


            foreach (var item in tempTarif)
            {
                // Orders whose ProductInfos is null fail both this test and the else-if below, so
                // they produce no entry at all.
                if(item.ProductInfos != null && string.IsNullOrEmpty(item.ProductInfos?.MultiTargetUrls))
                {
                    // Fixed texts mark the entry as online and immediately available. The auth URL
                    // starts from the order's URLToProduct, not the product link, and its suffix
                    // is built with the tariff's repGuid. Available is true only for an existing
                    // product flagged Available.
                    BookingHistoryForWeb bhf = new BookingHistoryForWeb()
                    {
                        DescriptionLong = item.ProductInfos?.TextBaustein1,
                        ID = i,
                        LocationCity = "Online",
                        TimesForCourses = "sofort verfügbar",
                        Length = item.ProductInfos.VideoLength,
                        ProductType = ChannelSetsData.productTypes.video,
                        Titel = item.ProductInfos?.ProductName,
                        Type = item.ProductInfos?.Categories,
                        URL = item.ProductInfos?.LinkToRessource,
                        ProductIDInitialShortCode = item.ProductInfos?.InternalShortCode,
                        URLWithAuthParameter = item.URLToProduct.TrimLastCharacter() + item.ProductInfos?.WebResourseLinkWithAuthentication(item.TarifReference.repGuid),
                        Product = item.ProductInfos?.Categories,
                        Description = item.TarifReference.Description,
                        ToDate = item.ProductInfos != null ? item.ProductInfos.ExpiredDate == null ? DateTime.MaxValue : Convert.ToDateTime(item.ProductInfos?.ExpiredDate) : DateTime.MaxValue,
                        RefToTeilnehmer = item.TarifReference.RefToTeilnehmer.TNID,
                        CustomerName = item.TarifReference.RefToTeilnehmer.DisplayNameFullTitels,
                        AutoIDNMTeilnehmerTarife = item.TarifReference.AutoIDNMTeilnehmerTarife,
                        BestaetigungBrief1 = item.TarifReference.anmeldungGenerated,
                        InvoiceGenerated = (item.TarifReference.gebuchteTarifeDesTeilnehmerCashTermine.Count == 0 ? false : true),
                        InternalNote = item.TarifReference.InternalNote,
                        LastPaidInvoice = item.TarifReference.LastPaidInvoice,
                        LastUnpaidInvoice = item.TarifReference.LastUnpaidInvoice,
                        Expired = item.TarifReference.Expired,
                        Available = (item.ProductInfos != null && item.ProductInfos.Available) ? true : false
                    };

                    // Same cancellation rule as in the single-contract method: a matching note and
                    // an expired tariff are both required.
                    if (item.TarifReference.Buchungsvermerk != null && (item.TarifReference.Buchungsvermerk.Contains(" Kursbuchung annuliert") || item.TarifReference.Buchungsvermerk.Contains("Kursstorno")) && item.TarifReference.Expired)
                        bhf.Storno = true;
                    else
                        bhf.Storno = false;

                    // Any exception while turning the product ID into text leaves an empty UID
                    // instead of ending the whole list.
                    try
                    {
                        bhf.UID = item.ProductInfos?.ID.ToString();
                    }
                    catch
                    {
                        bhf.UID = string.Empty;
                    }


                    // SeminarNr keeps at most the first five characters of the short code:
                    // "ABCDEFG" gives "ABCDE", "ABC" stays "ABC".
                    if (!string.IsNullOrEmpty(item.ProductInfos?.InternalShortCode))
                    {
                        if (item.ProductInfos?.InternalShortCode.Length > 5)
                            bhf.SeminarNr = item.ProductInfos?.InternalShortCode.Substring(0, 5);
                        else
                            bhf.SeminarNr = item.ProductInfos.InternalShortCode;

                    }


                    // Counter advances once per created entry.
                    i++;
                    ret.Add(bhf);
                }
                else if (item.ProductInfos != null)
                {
                    List<PDFDetails> pDFDetails = new List<PDFDetails>();
                    // Parses the product's JSON target list. Each element becomes its own entry
                    // below, with the element's title and URL.
                    List<PDFDetails> temp = JsonConvert.DeserializeObject<List<PDFDetails>>(item.ProductInfos?.MultiTargetUrls);

                    foreach (var multi in temp)
                    {
                        // The auth suffix comes from the element's validationCode, given the
                        // tariff's repGuid and the product ID. The other fields match the
                        // single-URL case.
                        BookingHistoryForWeb bhf = new BookingHistoryForWeb()
                        {
                            DescriptionLong = item.ProductInfos?.TextBaustein1,
                            ID = i,
                            Length = item.ProductInfos?.VideoLength,
                            LocationCity = "Online",
                            TimesForCourses = "sofort verfügbar",
                            ProductType = ChannelSetsData.productTypes.video,
                            Titel = multi.Title,
                            Type = item.ProductInfos?.Categories,
                            ProductIDInitialShortCode = item.ProductInfos?.InternalShortCode,
                            URL = multi.URL,
                            URLWithAuthParameter = multi.URL.TrimLastCharacter() + multi.validationCode(item.TarifReference.repGuid, item.ProductInfos?.ID.ToString() , session),
                            Product = item.ProductInfos?.Categories,
                            Description = item.TarifReference.Description,
                            ToDate = item.ProductInfos != null ? item.ProductInfos.ExpiredDate == null ? DateTime.MaxValue : Convert.ToDateTime(item.ProductInfos?.ExpiredDate) : DateTime.MaxValue,
                            RefToTeilnehmer = item.TarifReference.RefToTeilnehmer.TNID,
                            CustomerName = item.TarifReference.RefToTeilnehmer.DisplayNameFullTitels,
                            AutoIDNMTeilnehmerTarife = item.TarifReference.AutoIDNMTeilnehmerTarife,
                            BestaetigungBrief1 = item.TarifReference.anmeldungGenerated,
                            InvoiceGenerated = (item.TarifReference.gebuchteTarifeDesTeilnehmerCashTermine.Count == 0 ? false : true),
                            InternalNote = item.TarifReference.InternalNote,
                            LastPaidInvoice = item.TarifReference.LastPaidInvoice,
                            LastUnpaidInvoice = item.TarifReference.LastUnpaidInvoice,
                            Expired = item.TarifReference.Expired,
                            Available = (item.ProductInfos != null && item.ProductInfos.Available) ? true : false
                        };

                        // Storno rule again: note phrase plus expired tariff.
                        if (item.TarifReference.Buchungsvermerk != null && (item.TarifReference.Buchungsvermerk.Contains(" Kursbuchung annuliert") || item.TarifReference.Buchungsvermerk.Contains("Kursstorno")) && item.TarifReference.Expired)
                            bhf.Storno = true;
                        else
                            bhf.Storno = false;

                        // Same fallback to an empty UID as in the single-URL branch.
                        try
                        {
                            bhf.UID = item.ProductInfos?.ID.ToString();
                        }
                        catch
                        {
                            bhf.UID = string.Empty;
                        }

                        // Same five-character cut for the seminar number.
                        if (!string.IsNullOrEmpty(item.ProductInfos?.InternalShortCode))
                        {
                            if (item.ProductInfos?.InternalShortCode.Length > 5)
                                bhf.SeminarNr = item.ProductInfos?.InternalShortCode.Substring(0, 5);
                            else
                                bhf.SeminarNr = item.ProductInfos?.InternalShortCode;

                        }


                        // Counter advances once per target, so a product with two targets uses two
                        // consecutive IDs.
                        i++;
                        ret.Add(bhf);
                    }

                }
            }

            // Loads the participants' non-expired tariffs, newest by dateCreate first, matched by
            // TNID.
            var IQ11 = new BinaryOperator("Expired", false);
            var IQ22 = new InOperator("RefToTeilnehmer.TNID", teilnehmerIds);

            var xpQueryResult33 = new XPCollection<tblTarifeTeilnehmer>(session, CriteriaOperator.And(IQ11, IQ22), new SortProperty("dateCreate", DevExpress.Xpo.DB.SortingDirection.Descending));
            // Keeps in memory only tariffs whose referenced tariff defines a ChannelSet and whose
            // repGuid was not already reached through an order above.
            var tempTarifCS = xpQueryResult33.Where(d => !String.IsNullOrEmpty(d.RefIDToTarif.ChannelSet) && !(alreadyProcessedChannelSetsIDs.Contains(d.repGuid)));

            foreach (var item in tempTarifCS)
            {
                // The ChannelSet value of the referenced tariff is passed through convertToList,
                // and each resulting element is searched separately.
                var channelsets = convertToList(item.RefIDToTarif.ChannelSet);
                foreach (var channelSetsItem in channelsets)
                    ret.AddRange(GetChannelSetsDatasForHistory(channelSetsItem, session, item.repGuid, item, ret, i));
                // The counter moves once per tariff, not per appended entry. After three order
                // entries i is 3, so all calls for the first tariff get 3 and those for the second
                // get 4.
                i++;
            }
            // Order-based entries come first, followed by the channel-set entries in the order of
            // the tariffs.
            return ret;
        }



        

       


    }
}
