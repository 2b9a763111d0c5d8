/*
 * Builds the web list of online resources a participant may open, and collects generated documents
 * for a participant or its group. GetAllVideosForWeb first turns the participant's non-expired
 * online-resource orders into BookingHistoryForWeb entries. It then goes through the remaining
 * non-expired contracts whose tariff carries a channel set and hands each channel-set item to
 * GetChannelSetsDatasForWeb, passing the list built so far so that titles already listed are
 * skipped. A running ID counter is passed between the two methods. The two
 * getAllDocsFromReferenceParticipant overloads use the participant's rights management to return
 * either its own documents or those of every participant sharing a group index.
 */
#region Imports



using System;
using System.Collections.Generic;

using System.Drawing.Printing;

using System.Linq;

using System.Security.Claims;
using System.Text;

using DevExpress.Xpo;

using DevExpress.Xpo.Logger;

using DevExpress.Xpo.Logger.Transport;

using Login;



using Newtonsoft.Json;

using static K3Daten.ChannelSetsData;

using iTextSharp.text.pdf;
using static K3Daten.K3DataEnumDeclarations;
using MailBee;
using System.Collections;
using System.Runtime.InteropServices;

#endregion Imports



namespace K3Daten {
    public partial class HelperClassStreamHelper {


        /// <summary>
        /// Order entries come first, so a resource reachable both through an order and through a
        /// channel set appears once, in its order form; contract entries are appended afterwards.
        /// </summary>
        public static List<BookingHistoryForWeb> GetAllVideosForWeb(tblTeilnehmer participant, Session session) {
            List<BookingHistoryForWeb> bhf = new List<BookingHistoryForWeb>();

            // Filled with the repGuid of every contract that has an online-resource order here, so
            // the channel-set pass below leaves those contracts out.
            List<string> alreadyProcessedTarifsRepGuid = new List<string>();

            XPQuery<tblOrders> x = new DevExpress.Xpo.XPQuery<tblOrders>(session);
            // Only orders flagged as online resources whose contract is not expired and belongs to
            // this participant are returned.
            var query = from d in x
                        where d.IsOnlineResource == true && d.TarifReference.RefToTeilnehmer.TNID == participant.TNID
                        && d.TarifReference.Expired == false
                        select d;


            // Running ID for the entries; it is raised only when an entry is actually added, so
            // skipped orders use up no number.
            int idd = 0;
            // The query is enumerated here for the repGuids and again by the loop below; Distinct
            // keeps one repGuid per contract even when it has several orders.
            alreadyProcessedTarifsRepGuid.AddRange(query.Select(order => order.TarifReference.repGuid).Distinct().ToList());


            foreach (var item in query) {
                // The match is by product name, so of two orders for the same product only the
                // first produces entries.
                BookingHistoryForWeb tempChannelSetsData = bhf.Where(c => c.Titel == item.ProductInfos?.ProductName).FirstOrDefault();

                if (tempChannelSetsData == null) {
                    // Without MultiTargetUrls the product becomes a single entry; otherwise the
                    // field holds a JSON list of documents and each document becomes its own
                    // entry.
                    if (string.IsNullOrEmpty(item.ProductInfos?.MultiTargetUrls)) {
                        // URLWithAuthParameter is the TrimLastCharacter result of the order's
                        // URLToProduct, followed by the product's authentication link built for
                        // this contract's repGuid; when ProductInfos is null the concatenation
                        // gives only the first part.
                        BookingHistoryForWeb bhfsingle = new BookingHistoryForWeb() {
                            DescriptionLong = item.ProductInfos?.TextBaustein1,
                            ID = idd,
                            Length = item.ProductInfos?.VideoLength,
                            LocationCity = "Online",
                            TimesForCourses = "sofort verfügbar",
                            ProductIDInitialShortCode = item.ProductInfos?.InternalShortCode,
                            Expired = item.TarifReference.Expired,
                            Available = item.ProductInfos != null && item.ProductInfos.Available,
                            RefToTeilnehmer = participant.TNID,
                            CustomerName = participant.DisplayNameFullTitels,
                            ProductType = productTypes.youTubeVideo,
                            Titel = item.ProductInfos?.ProductName,
                            Type = item.ProductInfos?.Categories,
                            URL = item.ProductInfos?.LinkToRessource,
                            URLWithAuthParameter = StringAndMiscExtensions.TrimLastCharacter(item.URLToProduct) + item.ProductInfos?.WebResourseLinkWithAuthentication(item.TarifReference.repGuid),
                            Product = item.ProductInfos?.Categories
                        };

                        // Storno is set only when the booking note contains either cancellation
                        // phrase and the contract is expired; the single | evaluates both Contains
                        // calls, which is harmless because the null check comes first.
                        if (item.TarifReference.Buchungsvermerk != null && (item.TarifReference.Buchungsvermerk.Contains(" Kursbuchung annuliert") | item.TarifReference.Buchungsvermerk.Contains("Kursstorno")) && item.TarifReference.Expired == true)
                            bhfsingle.Storno = true;
                        else
                            bhfsingle.Storno = false;

                        // With ProductInfos null the null-conditional gives null rather than an
                        // exception, so UID ends up null; the catch sets an empty string only if
                        // ToString throws.
                        try { bhfsingle.UID = item.ProductInfos?.ID.ToString(); } catch { bhfsingle.UID = string.Empty; }
                        // SeminarNr keeps at most five characters of the short code: a
                        // seven-character code keeps its first five, a four-character code is kept
                        // whole.
                        if (!string.IsNullOrEmpty(item.ProductInfos?.InternalShortCode)) {
                            if (item.ProductInfos?.InternalShortCode.Length > 5)
                                bhfsingle.SeminarNr = item.ProductInfos?.InternalShortCode.Substring(0, 5);
                            else
                                bhfsingle.SeminarNr = item.ProductInfos?.InternalShortCode;
                        }

                        idd += 1;
                        bhf.Add(bhfsingle);
                    } else {
                        // Each PDFDetails item gives an entry titled with the document title,
                        // while the duplicate check above compared the product name, so document
                        // titles are not checked against each other.
                        var listOfDocs = JsonConvert.DeserializeObject<List<PDFDetails>>(item.ProductInfos?.MultiTargetUrls);

                        foreach (PDFDetails doc in listOfDocs) {
                            // Here the authentication part comes from the document's own
                            // validationCode, built from the contract repGuid, the product ID as
                            // text and the session.
                            BookingHistoryForWeb bhfsingle = new BookingHistoryForWeb() {
                                DescriptionLong = item.ProductInfos?.TextBaustein1,
                                ID = idd,
                                Length = item.ProductInfos?.VideoLength,
                                LocationCity = "Online",
                                TimesForCourses = "sofort verfügbar",
                                ProductIDInitialShortCode = item.ProductInfos?.InternalShortCode,
                                Expired = item.TarifReference.Expired,
                                Available = item.ProductInfos != null && item.ProductInfos.Available,
                                RefToTeilnehmer = participant.TNID,
                                CustomerName = participant.DisplayNameFullTitels,
                                ProductType = productTypes.youTubeVideo,
                                Titel = doc.Title,
                                Type = item.ProductInfos?.Categories,
                                URL = doc.URL,
                                URLWithAuthParameter = doc.URL + doc.validationCode(item.TarifReference.repGuid, item.ProductInfos?.ID.ToString(), session),
                                Product = item.ProductInfos?.Categories
                            };

                            if (item.TarifReference.Buchungsvermerk != null && (item.TarifReference.Buchungsvermerk.Contains(" Kursbuchung annuliert") | item.TarifReference.Buchungsvermerk.Contains("Kursstorno")) && item.TarifReference.Expired == true)
                                bhfsingle.Storno = true;
                            else
                                bhfsingle.Storno = false;

                            try { bhfsingle.UID = item.ProductInfos?.ID.ToString(); } catch { bhfsingle.UID = string.Empty; }
                            if (!string.IsNullOrEmpty(item.ProductInfos?.InternalShortCode)) {
                                if (item.ProductInfos?.InternalShortCode.Length > 5)
                                    bhfsingle.SeminarNr = item.ProductInfos?.InternalShortCode.Substring(0, 5);
                                else
                                    bhfsingle.SeminarNr = item.ProductInfos?.InternalShortCode;
                            }

                            idd += 1;
                            bhf.Add(bhfsingle);
                        }
                    }
                }
            }

            // Second pass: contracts that grant access through a channel set instead of an order.
            XPQuery<tblTarifeTeilnehmer> o = new DevExpress.Xpo.XPQuery<tblTarifeTeilnehmer>(session);
            // Contracts already covered by an order are excluded through the repGuid list, as are
            // expired ones and those whose tariff has an empty ChannelSet.
            var query2 =
                from d in o
                where d.Expired == false && !(string.IsNullOrEmpty(d.RefIDToTarif.ChannelSet)) && d.RefToTeilnehmer.TNID == participant.TNID && !alreadyProcessedTarifsRepGuid.Contains(d.repGuid)
                select d;

            foreach (tblTarifeTeilnehmer item in query2) {
                // convertToList breaks the tariff's ChannelSet string into the items looked up one
                // by one.
                List<string> list = convertToList(item.RefIDToTarif.ChannelSet);
                foreach (var item2 in list) {
                    // The argument bhf is evaluated before AddRange runs, so the callee sees the
                    // entries collected so far, including those from earlier items, and returns
                    // only new ones.
                    bhf.AddRange(GetChannelSetsDatasForWeb(item2, session, item.repGuid, bhf, item, idd));
                }
                // After each contract the counter restarts from the list size plus one; with 4
                // entries the next contract's first ID is 5. Calls for several items of one
                // contract all start from the same value.
                idd = bhf.Count;
                idd += 1;
            }


            return bhf;
        }


        /// <summary>
        /// Returns only new entries and leaves datas1 unchanged; number is the first ID to hand
        /// out. Webinar courses are handled first, then products, both matched on
        /// ChannelSetToSearch.
        /// </summary>
        public static List<BookingHistoryForWeb> GetChannelSetsDatasForWeb(string ChannelSetToSearch, Session session, string ContractRepGuid, List<BookingHistoryForWeb> datas1, tblTarifeTeilnehmer contract, int number = 0) {
            List<BookingHistoryForWeb> bhf = new List<BookingHistoryForWeb>();

            XPQuery<tblKursTimelineMainEntry> a = new DevExpress.Xpo.XPQuery<tblKursTimelineMainEntry>(session);

            // Contains is a substring test on the course pool's ChannelSet, so a search for "A1"
            // also matches a set holding "A12"; courses with status Storniert, Undefiniert or
            // Abgesagt are left out.
            var query =
                                    from c in a
                                    where c.KursIDReftblKursPool.IsWebinar == true && c.KursIDReftblKursPool.ChannelSet.Contains(ChannelSetToSearch) && c.Status != tblKursTimelineMainEntry.nutzungsStatusType.Storniert && c.Status != tblKursTimelineMainEntry.nutzungsStatusType.Undefiniert && c.Status != tblKursTimelineMainEntry.nutzungsStatusType.Abgesagt
                                    select c;



            // The local counter starts at the caller's value and rises with each added entry; the
            // caller does not read it back.
            int idd = number;

            foreach (var item in query) {
                // An entry is added only if its title is in neither the caller's list nor this
                // call's list, which also collapses several course dates that share one displayed
                // name.
                BookingHistoryForWeb temp3 = datas1.Where(c => c.Titel == item.DisplayedKursName).FirstOrDefault();
                BookingHistoryForWeb temp4 = bhf.Where(c => c.Titel == item.DisplayedKursName).FirstOrDefault();

                if (temp3 == null && temp4 == null) {
                    // The first element of convertToList on KursShort with separator "_" serves as
                    // the short product code and the base for SeminarNr.
                    List<string> list = convertToList(item.KursIDReftblKursPool.KursShort, "_");
                    var produktCodeShort = list[0];

                    BookingHistoryForWeb bhfsingle = new BookingHistoryForWeb() {
                        DescriptionLong = item.KursIDReftblKursPool.TextBaustein1,
                        IsFromChannelSet = true,
                        Length = "00:00:00",
                        Product = "Webinar",
                        LocationCity = "Online",
                        TimesForCourses = "sofort verfügbar",
                        ProductIDInitialShortCode = produktCodeShort,
                        Expired = contract.Expired,
                        RefToTeilnehmer = contract.RefToTeilnehmer.TNID,
                        CustomerName = contract.RefToTeilnehmer.DisplayNameFullTitels,
                        ProductType = productTypes.Webinar,
                        Titel = item.DisplayedKursName,
                        Type = "Webinar",
                        URL = item.WebinarLink,
                        URLWithAuthParameter = item.WebResourseLinkWithAuthentication(ContractRepGuid),
                        ID = idd
                    };

                    // Once the webinar has ended and a recording link exists, the entry points to
                    // the recording instead: URL and authentication link are switched and the type
                    // becomes youTubeVideo. The duplicate check above used the course name, while
                    // Titel may now become the linked product's name.
                    if (item.EndTime <= DateTime.Now && !(string.IsNullOrEmpty(item.WebinarAfterVideoLink))) {
                        bhfsingle.URL = item.WebinarAfterVideoLink;
                        bhfsingle.URLWithAuthParameter = item.WebResourseLinkAuthenticationAfterWebinar(ContractRepGuid);
                        // Guid.Empty means no product is linked to the recording, so the
                        // course-based title, length and code stay.
                        if (item.ProductIDAfterWebinar != Guid.Empty) {
                            XPQuery<tblProducts> b = new XPQuery<tblProducts>(session);
                            var temp = b.Where(p => p.ID == item.ProductIDAfterWebinar).FirstOrDefault();
                            // When the linked product is not found the entry keeps the course data
                            // while still pointing at the recording.
                            if (temp != null) {
                                bhfsingle.Titel = temp.ProductName;
                                bhfsingle.Length = temp.VideoLength;
                                bhfsingle.ProductIDInitialShortCode = temp.InternalShortCode;
                                bhfsingle.Product = temp.Categories;
                            }
                        }
                        bhfsingle.ProductType = productTypes.youTubeVideo;
                    }

                    if (contract.Buchungsvermerk != null && (contract.Buchungsvermerk.Contains(" Kursbuchung annuliert") | contract.Buchungsvermerk.Contains("Kursstorno")) && contract.Expired == true)
                        bhfsingle.Storno = true;
                    else
                        bhfsingle.Storno = false;

                    // UID here comes from the course pool's repGuid, not from a product ID as in
                    // the product entries below.
                    try { bhfsingle.UID = item.KursIDReftblKursPool.repGuid.ToString(); } catch { bhfsingle.UID = string.Empty; }

                    if (!string.IsNullOrEmpty(produktCodeShort)) {
                        if (produktCodeShort.Length > 5)
                            bhfsingle.SeminarNr = produktCodeShort.Substring(0, 5);
                        else
                            bhfsingle.SeminarNr = produktCodeShort;
                    }

                    idd += 1;

                    bhf.Add(bhfsingle);
                }
            }


            // Products qualify when their ChannelSet contains the search text as a substring, they
            // are available, and ExpiredDate is today or later or not set; a product whose
            // ExpiredDate is today is still included.
            IEnumerable<tblProducts> query2 = procHelper.getProductList(session).Where(d => d.ChannelSet != null && d.ChannelSet.Contains(ChannelSetToSearch) && d.Available && (d.ExpiredDate >= DateTime.Today || d.ExpiredDate == null));


            foreach (tblProducts p in query2) {
                // Writes product name, channel ID and channel set to the console for each matching
                // product.
                Console.WriteLine(p.ProductName + " " + p.ChannelID + " ---- " + p.ChannelSet);
                // Same single-or-multiple split as in GetAllVideosForWeb, but here every candidate
                // title, product or document, is checked against both lists before being added.
                if (string.IsNullOrEmpty(p.MultiTargetUrls)) {
                    BookingHistoryForWeb temp3 = bhf.Where(c => c.Titel == p.ProductName).FirstOrDefault();
                    BookingHistoryForWeb temp4 = datas1.Where(c => c.Titel == p.ProductName).FirstOrDefault();

                    if (temp3 == null && temp4 == null) {
                        var singleBHFW = new BookingHistoryForWeb() {
                            DescriptionLong = p.TextBaustein1,
                            ID = idd,
                            Length = p.VideoLength,
                            LocationCity = "Online",
                            TimesForCourses = "sofort verfügbar",
                            ProductIDInitialShortCode = p.InternalShortCode,
                            Expired = contract.Expired,
                            RefToTeilnehmer = contract.RefToTeilnehmer.TNID,
                            CustomerName = contract.RefToTeilnehmer.DisplayNameFullTitels,
                            ProductType = productTypes.youTubeVideo,
                            Titel = p.ProductName,
                            Type = p.Categories,
                            URL = p.LinkToRessource,
                            URLWithAuthParameter = StringAndMiscExtensions.TrimLastCharacter(p.LinkToRessource) + p.WebResourseLinkWithAuthentication(ContractRepGuid),
                            Product = p.Categories
                        };

                        if (contract.Buchungsvermerk != null && (contract.Buchungsvermerk.Contains(" Kursbuchung annuliert") | contract.Buchungsvermerk.Contains("Kursstorno")) && contract.Expired == true)
                            singleBHFW.Storno = true;
                        else
                            singleBHFW.Storno = false;

                        try { singleBHFW.UID = p.ID.ToString(); } catch { singleBHFW.UID = string.Empty; }

                        if (!string.IsNullOrEmpty(p.InternalShortCode)) {
                            if (p.InternalShortCode.Length > 5)
                                singleBHFW.SeminarNr = p.InternalShortCode.Substring(0, 5);
                            else
                                singleBHFW.SeminarNr = p.InternalShortCode;
                        }

                        idd += 1;

                        bhf.Add(singleBHFW);
                    }
                } else {
                    // Each document in the JSON list is checked on its own title, so a document
                    // already listed elsewhere is skipped while its siblings are still added.
                    var listOfDocs = JsonConvert.DeserializeObject<List<PDFDetails>>(p.MultiTargetUrls);

                    foreach (PDFDetails doc in listOfDocs) {
                        BookingHistoryForWeb temp3 = bhf.Where(c => c.Titel == doc.Title).FirstOrDefault();
                        BookingHistoryForWeb temp4 = datas1.Where(c => c.Titel == doc.Title).FirstOrDefault();

                        if (temp3 == null && temp4 == null) {
                            var singleBHFW = new BookingHistoryForWeb() {
                                DescriptionLong = p.TextBaustein1,
                                ID = idd,
                                Length = p.VideoLength,
                                LocationCity = "Online",
                                TimesForCourses = "sofort verfügbar",
                                ProductIDInitialShortCode = p.InternalShortCode,
                                Expired = contract.Expired,
                                RefToTeilnehmer = contract.RefToTeilnehmer.TNID,
                                CustomerName = contract.RefToTeilnehmer.DisplayNameFullTitels,
                                ProductType = productTypes.youTubeVideo,
                                Titel = doc.Title,
                                Type = p.Categories,
                                URL = doc.URL,
                                URLWithAuthParameter = doc.URL + doc.validationCode(ContractRepGuid, p.ID.ToString(), session),
                                Product = p.Categories
                            };

                            if (contract.Buchungsvermerk != null && (contract.Buchungsvermerk.Contains(" Kursbuchung annuliert") | contract.Buchungsvermerk.Contains("Kursstorno")) && contract.Expired == true)
                                singleBHFW.Storno = true;
                            else
                                singleBHFW.Storno = false;

                            try { singleBHFW.UID = p.ID.ToString(); } catch { singleBHFW.UID = string.Empty; }

                            if (!string.IsNullOrEmpty(p.InternalShortCode)) {
                                if (p.InternalShortCode.Length > 5)
                                    singleBHFW.SeminarNr = p.InternalShortCode.Substring(0, 5);
                                else
                                    singleBHFW.SeminarNr = p.InternalShortCode;
                            }

                            idd += 1;
                            bhf.Add(singleBHFW);
                        }
                    }
                }
            }

            return bhf;
        }


        /// <summary>
        /// Group-wide results need modification rights, the right to add persons, no self-usage
        /// booking and no invoice-receiver management; every other combination returns only the
        /// participant's own documents.
        /// </summary>
        public static List<centralGeneratedDocuments> getAllDocsFromReferenceParticipant(tblTeilnehmer referenceTeilnehmer) {
            List<centralGeneratedDocuments> allCGD = new List<centralGeneratedDocuments>();

            XPQuery<tblTeilnehmer> ar = new DevExpress.Xpo.XPQuery<tblTeilnehmer>(referenceTeilnehmer.Session);

            var rm = referenceTeilnehmer.getRightsManagement();
            if (rm.HasModificationRights && rm.AddPersons && !rm.BookingForSelfUsage && (rm.ManageInvoiceReceiverData == false)) {
                if (!string.IsNullOrEmpty(referenceTeilnehmer.GroupIndexRepGuid)) {
                    // The group's member list includes the reference participant itself, since it
                    // carries the same GroupIndexRepGuid, so its own documents are part of the
                    // result.
                    var query2 = ar.Where(c => c.GroupIndexRepGuid == referenceTeilnehmer.GroupIndexRepGuid).Select(c => c.repGuid);
                    List<string> allIDs = query2.ToList();

                    XPQuery<centralGeneratedDocuments> ag2 = new DevExpress.Xpo.XPQuery<centralGeneratedDocuments>(referenceTeilnehmer.Session);

                    // allIDs is a local list captured in the query, so the document query filters
                    // on the member repGuids collected above.
                    var query3 = ag2.Where(c => allIDs.Contains(c.RefTotblTeilnehmerGD.repGuid));
                    allCGD.AddRange(query3.ToList());
                } else {
                    // With rights but no group index the result is the same as for a participant
                    // without rights.
                    XPQuery<centralGeneratedDocuments> b = new DevExpress.Xpo.XPQuery<centralGeneratedDocuments>(referenceTeilnehmer.Session);

                    var query = b.Where(c => c.RefTotblTeilnehmerGD.repGuid == referenceTeilnehmer.repGuid);
                    allCGD.AddRange(query.ToList());
                }
            } else {
                XPQuery<centralGeneratedDocuments> a = new DevExpress.Xpo.XPQuery<centralGeneratedDocuments>(referenceTeilnehmer.Session);

                var query = a.Where(c => c.RefTotblTeilnehmerGD.repGuid == referenceTeilnehmer.repGuid);
                allCGD.AddRange(query.ToList());
            }
            return allCGD;
        }


        // gibt mir alle Dokumente am Mandanten für eine Gruppenzugehörigkeit
        public static List<centralGeneratedDocuments> getAllDocsFromReferenceParticipant(tblTeilnehmer referenceTeilnehmer, string segmentID) {
            // Unlike the overload above, the rights check ignores invoice-receiver management, and
            // a non-empty segmentID selects the group instead of the participant's own
            // GroupIndexRepGuid.
            List<centralGeneratedDocuments> allCGD = new List<centralGeneratedDocuments>();

            XPQuery<tblTeilnehmer> ar = new DevExpress.Xpo.XPQuery<tblTeilnehmer>(referenceTeilnehmer.Session);

            var rm = referenceTeilnehmer.getRightsManagement();
            if (rm.HasModificationRights && rm.AddPersons && !rm.BookingForSelfUsage) {
                // segmentID is compared with GroupIndexRepGuid directly, so an ID matching no
                // participant gives an empty list rather than falling back to the participant's
                // own group.
                if (!string.IsNullOrEmpty(segmentID)) {
                    // wenn die Empfängerid setzt ist, nutze diese!
                    var query2 = ar.Where(c => c.GroupIndexRepGuid == segmentID).Select(c => c.repGuid);
                    List<string> allIDs = query2.ToList();

                    XPQuery<centralGeneratedDocuments> ag2 = new DevExpress.Xpo.XPQuery<centralGeneratedDocuments>(referenceTeilnehmer.Session);

                    var query3 = ag2.Where(c => allIDs.Contains(c.RefTotblTeilnehmerGD.repGuid));
                    allCGD.AddRange(query3.ToList());
                } else {
                    // Without segmentID the lookup is the same as in the other overload: the
                    // participant's own group if set, otherwise only its own documents.
                    if (!string.IsNullOrEmpty(referenceTeilnehmer.GroupIndexRepGuid)) {
                        var query2 = ar.Where(c => c.GroupIndexRepGuid == referenceTeilnehmer.GroupIndexRepGuid).Select(c => c.repGuid);
                        List<string> allIDs = query2.ToList();

                        XPQuery<centralGeneratedDocuments> ag2 = new DevExpress.Xpo.XPQuery<centralGeneratedDocuments>(referenceTeilnehmer.Session);

                        var query3 = ag2.Where(c => allIDs.Contains(c.RefTotblTeilnehmerGD.repGuid));
                        allCGD.AddRange(query3.ToList());
                    } else {
                        XPQuery<centralGeneratedDocuments> b = new DevExpress.Xpo.XPQuery<centralGeneratedDocuments>(referenceTeilnehmer.Session);

                        var query = b.Where(c => c.RefTotblTeilnehmerGD.repGuid == referenceTeilnehmer.repGuid);
                        allCGD.AddRange(query.ToList());
                    }
                }
            } else {
                // Participants lacking any of the three rights see only documents linked to their
                // own repGuid.
                XPQuery<centralGeneratedDocuments> a = new DevExpress.Xpo.XPQuery<centralGeneratedDocuments>(referenceTeilnehmer.Session);

                var query = a.Where(c => c.RefTotblTeilnehmerGD.repGuid == referenceTeilnehmer.repGuid);
                allCGD.AddRange(query.ToList());
            }
            return allCGD;
        }



        /// <summary>
        /// The text is encoded as UTF-8 and the bytes as Base64; for example "A" becomes "QQ==". A
        /// null argument makes GetBytes throw.
        /// </summary>
        public static string Base64Encode(string plainText) {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Reverses Base64Encode; input that is not valid Base64 makes FromBase64String throw a
        /// FormatException, and the bytes are read back as UTF-8.
        /// </summary>
        public static string Base64Decode(string base64EncodedData) {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }

}
