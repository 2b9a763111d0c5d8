/*
 * Static helpers for the booking and invoicing code. They build access codes for videos and
 * webinars, either by encrypting the contract data locally or by fetching them from a configured
 * web endpoint. They also turn objects into XML and back, read amounts out of display text, and
 * compute the full price breakdown into the shared static fields of BookingMethods and into
 * txtPreisAnzeige. Other helpers hand out accounting batch numbers, undo the invoicing of a
 * course, persist generated documents, find course leaders booked at overlapping times and fold
 * attended lessons into a participant's course unit counters. calculatePreis assumes
 * BookingMethods already holds the extra costs, discount and one-time fee for the current booking,
 * and it overwrites the totals left by any earlier run.
 */
using DevExpress.Xpo;
using iTextSharp.text.html;
using KursOrganizer;
using Datenbank.Login;
using K3.Parameter;
using Microsoft.CSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using K3Daten.Data;
using K3.classes;
using UnidecodeSharpFork;
using K3Security;
using System.Collections.Concurrent;
using static K3Daten.tblSerienbuchung;
using static K3Daten.tblKursTimeline;
using K3.Helper.Logger;
using Newtonsoft.Json;
using EasyHttp.Http;
using Newtonsoft.Json.Linq;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Returns an access code for a contract, product or webinar. When SkipOnlineValidation is
        /// set, the code is built locally as an AES-encrypted, pipe-joined string. Otherwise it
        /// comes from the GetAuthParameter endpoint under WebContentValidierungsBasisAdresse.
        /// </summary>
        public static string GetVideoValidationCode(validationSource Source, string ContractID, string ProductID, Session ses = null)
        {
            if (SkipOnlineValidation)
            {
                string contractID = ContractID;
                string productID = ProductID;
                string teilnehmerStatus = (Source == validationSource.Webinar ? "Webinar" : string.Empty);

                XPQuery<tblTarifeTeilnehmer> collTeilnahmeTarif = new XPQuery<tblTarifeTeilnehmer>(ses);
                string ret = string.Empty;

                // The embedded date is today plus two days, formatted as a short date in the
                // current culture, so the encrypted text changes with both the day and the
                // machine's culture.
                DateTime dtAuth = DateTime.Today.AddDays(2);
                string strAuth = dtAuth.ToShortDateString();

                switch (Source)
                {
                    case validationSource.Contract:
                        // The plaintext is the contract ID and the date joined by a pipe,
                        // encrypted with the key tblTeilnehmer.cryptPWD.
                        ret = KursOrganizer.classes.Crypto.EncryptStringAES(contractID + "|" + strAuth, tblTeilnehmer.cryptPWD);
                        break;

                    case validationSource.Product:
                        // The product ID is appended as a third pipe-separated segment, so product
                        // codes differ from contract codes for the same contract.
                        ret = KursOrganizer.classes.Crypto.EncryptStringAES(contractID + "|" + strAuth + "|" + productID, tblTeilnehmer.cryptPWD);
                        break;

                    case validationSource.Webinar:
                        // A webinar code encrypts the same plaintext as a contract code, because
                        // ProductID is not included here.
                        ret = KursOrganizer.classes.Crypto.EncryptStringAES(contractID + "|" + strAuth, tblTeilnehmer.cryptPWD);
                        break;

                    // Any other source leaves ret empty, so the method returns the encoded form of
                    // an empty string.
                    default:
                        break;
                }

                // The ciphertext is passed through iTextSharp's HtmlEncoder before it is returned.
                return HtmlEncoder.Encode(ret);
            }
            else
            {
                string authParam = string.Empty;
                string validationURL = K3.classes.publicProperties.Instance().PropertiesClass.WebContentValidierungsBasisAdresse;
                // Without a configured base address no request is sent, and the caller gets an
                // empty string.
                if (string.IsNullOrEmpty(validationURL)) return ""; ;
                switch (Source)
                {
                    case validationSource.Contract:
                        HttpClient httpClientContract = new HttpClient();
                        // The base address is joined to "GetAuthParameter" by plain concatenation,
                        // so it must already end with the separator the endpoint expects, and the
                        // IDs are inserted without escaping.
                        HttpResponse responseContract = httpClientContract.Get(validationURL + "GetAuthParameter?Contract=" + ContractID);
                        string rawContract = responseContract.RawText;
                        // The response body is parsed with Json.NET and its string form is
                        // returned, so a body that is not valid JSON ends in an exception.
                        dynamic dynObjContract = JsonConvert.DeserializeObject(rawContract);
                        return dynObjContract.ToString();

                    case validationSource.Product:
                        HttpClient httpClient = new HttpClient();
                        // For products, the product ID is sent as the "product" query parameter
                        // next to the contract.
                        HttpResponse response = httpClient.Get(validationURL + "GetAuthParameter?Contract=" + ContractID + "&product=" + ProductID);
                        string raw = response.RawText;
                        dynamic dynObj = JsonConvert.DeserializeObject(raw);
                        return dynObj.ToString();

                    case validationSource.Webinar:
                        HttpClient httpClientWebinar = new HttpClient();
                        // For webinars, ProductID is sent under the "webinar" query parameter
                        // instead.
                        HttpResponse responseWebinar = httpClientWebinar.Get(validationURL + "GetAuthParameter?Contract=" + ContractID + "&webinar=" + ProductID);
                        string rawWebinar = responseWebinar.RawText;
                        dynamic dynObjWebinar = JsonConvert.DeserializeObject(rawWebinar);
                        return dynObjWebinar.ToString();

                    default:
                        break;
                }
                // Only reached for a source outside the three cases, and it returns an empty
                // string.
                return authParam;
            }
        }

        /// <summary>
        /// Reads XML text into a new T using XmlSerializer; malformed XML or a root element that
        /// does not match T makes Deserialize throw.
        /// </summary>
        public static T Deserialize<T>(string input) where T : class
        {
            System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(T));

            using (StringReader sr = new StringReader(input))
            {
                return (T)ser.Deserialize(sr);
            }
        }

        public static string Serialize<T>(T ObjectToSerialize)
        {
            // The serializer is built from the runtime type rather than T, so a derived object is
            // written with its own members; a null argument throws at GetType.
            XmlSerializer xmlSerializer = new XmlSerializer(ObjectToSerialize.GetType());

            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, ObjectToSerialize);
                // Because StringWriter reports UTF-16, the XML declaration in the result names
                // utf-16 whatever encoding the text is later saved in.
                return textWriter.ToString();
            }
        }

        /// <summary>
        /// Writes indented XML without a declaration and without the xsi/xsd namespace attributes,
        /// which suits embedding the fragment inside other text.
        /// </summary>
        public static string SerializeWithoutNameSpaces<T>(T ObjectToSerialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(ObjectToSerialize.GetType());
            // A namespace list holding only the empty qualified name stops XmlSerializer from
            // adding its default xmlns:xsi and xmlns:xsd declarations to the root.
            XmlSerializerNamespaces nameSpace = new XmlSerializerNamespaces(new[] { System.Xml.XmlQualifiedName.Empty });
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            using (StringWriter textWriter = new StringWriter())
            {
                using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(textWriter, settings))
                {
                    xmlSerializer.Serialize(xmlWriter, ObjectToSerialize, nameSpace);
                    return textWriter.ToString();
                }
            }
        }

        /// <summary>
        /// Takes the first line of the cash entry's AnzeigeString and returns its amount. The text
        /// is split into lines, and each line is split at colons into a Text and a Preis column.
        /// For example, "Grundpreis: 120,00" gives Preis " 120,00", which getCurrencyFromString
        /// turns into 120.00.
        /// </summary>
        public static decimal getGrundbetragVomAnzeigeString(tblCashTermine c)
        {
            char[] delimiterChars = { ':' };
            // AnzeigeString must not be null; an empty string still yields one empty row, and that
            // row's price then parses as 0.
            string[] lines = c.AnzeigeString.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            DataTable dtPreisZusammensetzung = new DataTable();
            dtPreisZusammensetzung.Columns.Add("Text", typeof(string));
            dtPreisZusammensetzung.Columns.Add("Preis", typeof(string));

            foreach (string item in lines)
            {
                int count = 0;
                DataRow dr = dtPreisZusammensetzung.NewRow();
                foreach (string item1 in item.Split(delimiterChars))
                {
                    string val = item1;
                    // Sign markers that the price labels put before amounts are stripped. A " -"
                    // is removed, the next character is dropped and a minus is prefixed, so " -
                    // 5,00" becomes "-5,00".
                    val = val.Replace(" +", "");
                    if (val.Contains(" -"))
                    {
                        val = val.Replace(" -", "");
                        val = val.Remove(0, 1);
                        val = "-" + val;
                    }
                    val = val.Replace(" =", "");
                    // A third or later segment means the text itself held a colon. Text and the
                    // previous segment are rejoined with ":", and the new segment becomes the
                    // price, so "Kurs: Teil 1: 50,00" gives Text "Kurs: Teil 1" and Preis "
                    // 50,00".
                    if (count > 1)
                    {
                        dr[0] = dr[0].ToString() + ":" + dr[1].ToString();
                        count = 1;
                    }
                    dr[count] = val;
                    count++;
                }
                dtPreisZusammensetzung.Rows.Add(dr);
            }
            // Only row 0, the first line, is read; any further lines are parsed but not used.
            decimal decReturn = getCurrencyFromString(dtPreisZusammensetzung.Rows[0][1].ToString());

            return decReturn;
        }

        /// <summary>
        /// Keeps only the digits and divides by 100, which assumes exactly two decimal places.
        /// "12,50" becomes 1250 and then 12.50, while "12,5" would become 1.25. A minus sign is
        /// dropped too, and a non-empty string without digits ends in a FormatException.
        /// </summary>
        private static decimal getCurrencyFromString(string s)
        {
            if (string.IsNullOrEmpty(s)) s = "0";
            s = s.Trim();
            string result = string.Join(null, Regex.Split(s, "[^\\d]"));
            decimal decReturn = System.Convert.ToDecimal(Convert.ToDecimal(result) / Convert.ToDecimal(100));
            return decReturn;
        }

        /// <summary>
        /// Static text of the last price breakdown built by calculatePreis; it is shared by every
        /// caller of this class.
        /// </summary>
        public static string txtPreisAnzeige { get; set; }

        /// <summary>
        /// Builds the price breakdown text in this order: base price, optional one-time fee,
        /// selected extra costs, discount, discount cards, total and contained VAT. Along the way
        /// it fills the VAT rows, the extra-cost totals, the final gross and net amounts and the
        /// discount card table in BookingMethods.
        /// </summary>
        public static void calculatePreis(priceDetails PriceDetail, bool oneTimeFeeActivated, bool ExtraKostenVisible, List<rabattItems> selectedDiscountItems)
        {
            DataTable dtRabattkartenTabelle = new DataTable();

            // The VAT rows and extra-cost totals are reset before the null check. A null
            // PriceDetail therefore leaves an empty VAT table and zero extras, while the older end
            // amounts stay in place.
            BookingMethods.dtUmsatzsteuer.Rows.Clear();

            if (!dtRabattkartenTabelle.Columns.Contains("RabattkartenText"))
            {
                dtRabattkartenTabelle.Columns.Add("RabattkartenText", typeof(string));
                dtRabattkartenTabelle.Columns.Add("RabattBetrag", typeof(decimal));
            }
            dtRabattkartenTabelle.TableName = "RabattkartenTabelle";

            BookingMethods.ExtraKostenGesamtBrutto = 0;
            BookingMethods.ExtraKostenGesamtNetto = 0;

            priceDetails priceResult = PriceDetail;
            if (priceResult == null) return;

            string txtPreis = string.Empty;
            txtPreis += BookingMethods.getFormattedPreisLabel("Grundpreis", BookingMethods.getCurVal(priceResult.baseAmountBrutto), "+") + Environment.NewLine;
            // Each VAT row is added through addRowdtUmsatzsteuer and the result is copied back
            // into the shared table; the base row uses the net amount and VAT of the price result.
            BookingMethods.dtUmsatzsteuer = addRowdtUmsatzsteuer(BookingMethods.dtUmsatzsteuer, priceResult.AmountNetto, priceResult.VAT).Copy();

            // The one-time fee counts only when it is positive and activated. Its net value is
            // derived from the gross with the separate rate UmsatzSteuerSatzSonderBeitrag, and
            // otherwise both fee fields are zeroed so the totals leave it out.
            if (BookingMethods.PreisSockelBetrag > 0 && oneTimeFeeActivated)
            {
                txtPreis += BookingMethods.getFormattedPreisLabel(BookingMethods.PreisSockelBetragBeschreibung, BookingMethods.getCurVal(BookingMethods.PreisSockelBetragBrutto), "+") + System.Environment.NewLine;
                BookingMethods.PreisSockelBetragBruttoNachAuswahl = BookingMethods.PreisSockelBetragBrutto;
                BookingMethods.PreisSockelBetragNettoNachAuswahl = KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(BookingMethods.PreisSockelBetragBruttoNachAuswahl, BookingMethods.UmsatzSteuerSatzSonderBeitrag, K3.classes.publicProperties.Instance().PropertiesClass);
                BookingMethods.dtUmsatzsteuer = addRowdtUmsatzsteuer(BookingMethods.dtUmsatzsteuer, BookingMethods.PreisSockelBetragNettoNachAuswahl, BookingMethods.UmsatzSteuerSatzSonderBeitrag).Copy();
            }
            else
            {
                BookingMethods.PreisSockelBetragBruttoNachAuswahl = 0;
                BookingMethods.PreisSockelBetragNettoNachAuswahl = 0;
            }

            if (ExtraKostenVisible)
            {
                foreach (DataRow drExtraKosten in BookingMethods.dtExtraKosten.Rows)
                {
                    // The Selected column is compared as text, so true values in any letter case
                    // count.
                    if (drExtraKosten["Selected"].ToString() == "True" || drExtraKosten["Selected"].ToString().ToLower().Contains("true"))
                    {
                        string valUmsatzSteuer = drExtraKosten["Umsatzsteuer"].ToString();
                        // The VAT rate may use a comma or a dot; after the swap both "19,5" and
                        // "19.5" parse as 19.5 under the invariant culture.
                        valUmsatzSteuer = valUmsatzSteuer.Replace(",", ".");
                        decimal decUmsatzsteuer = System.Convert.ToDecimal(valUmsatzSteuer, System.Globalization.CultureInfo.InvariantCulture);

                        // The line is added to the text before the unit checks, so a selected
                        // extra that is not counted below still appears in the breakdown.
                        txtPreis += BookingMethods.getFormattedPreisLabel(drExtraKosten["Beschreibung"].ToString(), BookingMethods.getCurVal(System.Convert.ToDecimal(drExtraKosten["Gesamtkosten"])), "+") + System.Environment.NewLine;
                        // An extra is added to the totals when its unit count is not "0" and
                        // anzahlMinus1 is false. If anzahlMinus1 is set, it counts only with more
                        // than one unit, and a count of "0" never counts.
                        if (drExtraKosten["AnzahlEinheiten"].ToString() != "0" && (drExtraKosten["anzahlMinus1"].ToString() == "False" || drExtraKosten["anzahlMinus1"].ToString() == "false"))
                        {
                            BookingMethods.ExtraKostenGesamtBrutto += System.Convert.ToDecimal(drExtraKosten["Gesamtkosten"]);
                            string valGesamtpreis = drExtraKosten["NettoGesamtPreis"].ToString();
                            valGesamtpreis = valGesamtpreis.Replace(",", ".");
                            decimal decGesamtpreis = System.Convert.ToDecimal(valGesamtpreis, System.Globalization.CultureInfo.InvariantCulture);
                            BookingMethods.ExtraKostenGesamtNetto += decGesamtpreis;
                            BookingMethods.dtUmsatzsteuer = addRowdtUmsatzsteuer(BookingMethods.dtUmsatzsteuer, decGesamtpreis, getValidUST(decUmsatzsteuer)).Copy();
                        }
                        else
                        {
                            if (drExtraKosten["AnzahlEinheiten"].ToString() == "1" && drExtraKosten["anzahlMinus1"].ToString() == "true")
                            {
                                continue;
                            }
                            else if (System.Convert.ToInt32(drExtraKosten["AnzahlEinheiten"].ToString()) > 1)
                            {
                                BookingMethods.ExtraKostenGesamtBrutto += System.Convert.ToDecimal(drExtraKosten["Gesamtkosten"]);
                                string valNettoGesamtPreis = drExtraKosten["NettoGesamtPreis"].ToString().Replace(",", ".");
                                decimal decNettoGesamtPreis = System.Convert.ToDecimal(valNettoGesamtPreis, System.Globalization.CultureInfo.InvariantCulture);
                                BookingMethods.ExtraKostenGesamtNetto += decNettoGesamtPreis;
                                BookingMethods.dtUmsatzsteuer = addRowdtUmsatzsteuer(BookingMethods.dtUmsatzsteuer, decNettoGesamtPreis, getValidUST(decUmsatzsteuer)).Copy();
                            }
                        }
                    }
                }
            }
            
            // The discount line is always written, even when BookingMethods.Rabatt is zero.
            txtPreis += BookingMethods.getFormattedPreisLabel(BookingMethods.addRabattText + " (Rabatt)", BookingMethods.getCurVal(BookingMethods.Rabatt), "-") + Environment.NewLine;
            // The heading goes in whenever the list has items, even if none of them is selected.
            if (selectedDiscountItems.Count > 0) txtPreis = String.Format("{0}Rabattkarten:              {1}", txtPreis, Environment.NewLine);
            decimal RabattkartenGesamt = new decimal();
            foreach (rabattItems item in selectedDiscountItems)
            {
                if (item.Selected)
                {
                    try
                    {
                        rabattItems discountItem = item;
                        RabattkartenGesamt += discountItem.DiscountOutput;
                        txtPreis += BookingMethods.getFormattedPreisLabel(discountItem.Description, BookingMethods.getCurVal(discountItem.DiscountOutput), "-") + Environment.NewLine;
                        DataRow dr = dtRabattkartenTabelle.NewRow();
                        dr[0] = discountItem.Description;
                        dr[1] = discountItem.DiscountOutput;
                        dtRabattkartenTabelle.Rows.Add(dr);
                    }
                    catch
                    {
                        if (BookingMethods.dtRabattkartenChangeSpeicher.Rows.Count > 0)
                        {
                            foreach (DataRow dr0 in BookingMethods.dtRabattkartenChangeSpeicher.Rows)
                            {
                                if (dr0[0].ToString().ToLower().Contains("sonderrabatt"))
                                {
                                    txtPreis += BookingMethods.getFormattedPreisLabel("Sonderrabatt", BookingMethods.getCurVal(System.Convert.ToDecimal(dr0[1].ToString())), "-") + Environment.NewLine;
                                    RabattkartenGesamt += Convert.ToDecimal(dr0[1].ToString());
                                    DataRow dr = dtRabattkartenTabelle.NewRow();
                                    dr[0] = "Sonderrabatt";
                                    dr[1] = Convert.ToDecimal(dr0[1].ToString());
                                    dtRabattkartenTabelle.Rows.Add(dr);
                                }
                            }
                        }
                    }
                }
            }

            // The discount cards are entered as one VAT row, using their summed gross total
            // converted to net at the base VAT rate.
            BookingMethods.dtUmsatzsteuer = addRowdtUmsatzsteuer(BookingMethods.dtUmsatzsteuer, KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(RabattkartenGesamt, priceResult.VAT, K3.classes.publicProperties.Instance().PropertiesClass), priceResult.VAT, false, null).Copy();

            // Example: base 100, fee 10, extras 20, Rabatt 5 and cards 15 give a gross total of
            // 110. The net total repeats this with net values, each discount converted at the base
            // VAT rate, and the contained VAT is the difference.
            BookingMethods.EndBetragBrutto = priceResult.baseAmountBrutto + BookingMethods.PreisSockelBetragBruttoNachAuswahl + BookingMethods.ExtraKostenGesamtBrutto - BookingMethods.Rabatt - RabattkartenGesamt;
            BookingMethods.EndBetragNetto = priceResult.AmountNetto + BookingMethods.PreisSockelBetragNettoNachAuswahl + BookingMethods.ExtraKostenGesamtNetto - KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(BookingMethods.Rabatt, priceResult.VAT, K3.classes.publicProperties.Instance().PropertiesClass) - KursOrganizer.classes.BruttoNetto.getCalculatedNettoValue(RabattkartenGesamt, priceResult.VAT, K3.classes.publicProperties.Instance().PropertiesClass);
            BookingMethods.EndBetragEnthalteneUST = BookingMethods.EndBetragBrutto - BookingMethods.EndBetragNetto;

            txtPreis += BookingMethods.getFormattedPreisLabel("Gesamtbetrag", BookingMethods.getCurVal(BookingMethods.EndBetragBrutto).ToString(), "=") + Environment.NewLine;
            txtPreis += BookingMethods.getFormattedPreisLabel("enthaltene USt.", BookingMethods.getCurVal(BookingMethods.EndBetragEnthalteneUST), " ");

            // The local card table is published as a copy, so later changes to one table do not
            // affect the other.
            BookingMethods.dtRabattkartenTabelle = dtRabattkartenTabelle.Copy();


            txtPreisAnzeige = txtPreis;
            // With later invoicing, only the display text is replaced by a fixed message; all
            // totals above are still computed and stored.
            if (BookingMethods.BuchungMitSpätererRechnungslegung) txtPreisAnzeige = "Preisberechnung bei späterer Rechnungslegung";
        }

        /// <summary>
        /// Looks up each repGuid from the list in the cached internal participants and appends its
        /// DisplayName followed by "&lt;br /&gt;". GUIDs with no match are skipped, and an empty
        /// result means none were found.
        /// </summary>
        public static string getCoursleaderByNameFromGivenRepGuidAsHTMLString(string repGuids)
        {
            string ausgabe = string.Empty;
            List<string> RepGuid = convertToList(repGuids);
            foreach (string teilRep in RepGuid)
            {
                var tn = centralTempDataStore.Instance().xpTeilnehmerIntern.Where(c => c.repGuid == teilRep).FirstOrDefault();
                if (tn != null) ausgabe += tn.DisplayName + "<br />";
            }
            return ausgabe;
        }

        /// <summary>
        /// The next batch number is the highest BuchhaltungsstapelNummer among all cash entries
        /// plus one; the value assigned before it is always overwritten.
        /// </summary>
        public static int getBuchhaltungsstapelNummer(Session ses)
        {
            int retInt = 1;
            XPQuery<tblCashTermine> collTeilnahmeTarif = new XPQuery<tblCashTermine>(ses);
            retInt = collTeilnahmeTarif.Max(x => x.BuchhaltungsstapelNummer) + 1;

            return retInt;
        }

        /// <summary>
        /// Same as getBuchhaltungsstapelNummer, but counts separately on
        /// BuchhaltungsstapelNummerVProbe.
        /// </summary>
        public static int getBuchhaltungsstapelNummerProbe(Session ses)
        {
            int retInt = 1;
            XPQuery<tblCashTermine> collTeilnahmeTarif = new XPQuery<tblCashTermine>(ses);
            retInt = collTeilnahmeTarif.Max(x => x.BuchhaltungsstapelNummerVProbe) + 1;
            return retInt;
        }

        /// <summary>
        /// For every participant tariff booked on the course, deletes its cash entries in the
        /// default session. In each timeline of the course, it then flags that participant's course
        /// entries for later invoicing and saves them.
        /// </summary>
        public static void revertInvoicingForSpecificCourse(Guid KursGuid)
        {
            XPQuery<tblTarifeTeilnehmer> collTeilnahmeTarif = new XPQuery<tblTarifeTeilnehmer>(XpoDefault.Session);
            var itemColl = from c in collTeilnahmeTarif
                           where c.GuidIDFromCourse != null && c.GuidIDFromCourse.GuidKursID == KursGuid
                           select c;

            foreach (tblTarifeTeilnehmer C in itemColl)
            {
                XpoDefault.Session.Delete(C.gebuchteTarifeDesTeilnehmerCashTermine.ToList());
                foreach (tblKursTimeline tmeln in C.GuidIDFromCourse.KursTimeLine)
                {
                    // Only entries whose participant TNID matches the tariff's participant are
                    // flagged, so the other participants of the same timeline are left untouched.
                    foreach (tblNMKurseTeilnehmer nmKurse in tmeln.TeilnehmerDesKurses.Where(x => x.RefIDtblTeilnehmer.TNID == C.RefToTeilnehmer.TNID))
                    {
                        nmKurse.NachtraeglicheRechnungslegung = true;
                        nmKurse.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Saves the document, also saves it to the superior session for types in DocTypesToCopy,
        /// and then commits its session.
        /// </summary>
        public static void ensureDocumentSaved(centralGeneratedDocuments documents)
        {
            documents.Save();

            if (DocTypesToCopy.Contains(documents.DocumentType))
            {
                //this part saves the document one more time the xp thread to persist the documents
                documents.SaveDocToSuperior();
            }

            try
            {

                // The commit only succeeds when the document's session is a UnitOfWork; for any
                // other session the cast throws, the exception is caught and nothing further
                // happens.
                UnitOfWork uow = (UnitOfWork)documents.Session;
                uow.CommitChanges();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the course leaders booked on other timelines whose time overlaps the given one,
        /// each with a reason. A null timeline gives an empty list.
        /// </summary>
        public static List<OccupiedCourseleaders> getAllBookedCourseleadersForSpecificTimeLine(tblKursTimeline kursTimeline)
        {
            List<OccupiedCourseleaders> ret = new List<OccupiedCourseleaders>();
            if (kursTimeline != null)
            {
                DateTime tSart = kursTimeline.StartTime;
                DateTime tEnd = kursTimeline.EndTime;
                List<buchungsStatus> toFilter = new List<buchungsStatus> { buchungsStatus.Cancelled, buchungsStatus.NoCourse };
                Console.WriteLine("1:" + DateTime.Now.ToString("hh:mm:ss.fff"));
                XPQuery<tblNMKurseTeilnehmer> collNMKurse = new XPQuery<tblNMKurseTeilnehmer>(globaleWerte.Instance().dbConnect.GetNewUnitOfWork());
                // The database query loads only team-leader entries whose timeline starts on the
                // same calendar day, is a different timeline and is neither cancelled nor marked
                // as no course. The exact overlap is checked afterwards in memory.
                var NMKurseColl = collNMKurse.Where(c => c.Teamleiter == true && c.RefIDtblKursTimeline.StartTime.Date == tSart.Date && c.RefIDtblKursTimeline.AutoIDKursDates != kursTimeline.AutoIDKursDates && !toFilter.Contains(c.RefIDtblKursTimeline.Status)).ToList();
                Console.WriteLine("22:" + DateTime.Now.ToString("hh:mm:ss.fff") + ret.Count.ToString());
                foreach (var TL in NMKurseColl)
                {
                    // check alle tage ob eine überschneidung vorhanden ist.

                    if (streamHelperTimeCalculations.checkInterceptionOfTwoPeriodsOfTime(TL.RefIDtblKursTimeline.StartTime, TL.RefIDtblKursTimeline.EndTime, tSart, tEnd) && TL.RefIDtblKursTimeline != kursTimeline)
                    {
                        OccupiedCourseleaders occupied = new OccupiedCourseleaders();

                        // An absence reason containing "urlaub" in any letter case is reported as
                        // "Urlaub"; otherwise the reason is the long name of the overlapping
                        // course.
                        if (TL.AbwesenheitsGrund != null && TL.AbwesenheitsGrund.ToLower().Contains("urlaub")) occupied.OccupiedReason = "Urlaub";
                        else occupied.OccupiedReason = TL.RefIDtblKursTimeline.DisplayedKursNameLong;
                        occupied.TNIDofCourseLeader = TL.RefIDtblTeilnehmer.TNID;
                        ret.Add(occupied);
                    }
                }
                Console.WriteLine("2:" + DateTime.Now.ToString("hh:mm:ss.fff") + ret.Count.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Combines the calendar day of datePart with the clock time of timePart by formatting both
        /// and parsing them in the current culture. Common short time formats drop the seconds, so
        /// a time of 14:30:45 gives that day at 14:30. If parsing fails, datePart is returned
        /// unchanged.
        /// </summary>
        public static DateTime setDateAndTime(DateTime datePart, DateTime timePart)
        {
            try
            {
                DateTime dtRet = DateTime.Parse(datePart.ToShortDateString() + " " + timePart.ToShortTimeString());
                return dtRet;
            }
            catch
            {
                return datePart;
            }
        }

        /// <summary>
        /// Updates the participant's course unit counters from their course entries. If
        /// KurseinheitenZählerDarfNichtNegativWerden is off, it instead removes every counter item
        /// linked to a course entry and leaves the manual items.
        /// </summary>
        public static void SummarizeCreditPointsToTeilnehmerData(tblTeilnehmer teil)
        {
            if (teil == null) return;
            if (!K3.classes.publicProperties.Instance().PropertiesClass.KurseinheitenZählerDarfNichtNegativWerden)
            {
                var countUntouched = teil.getCourseUnitCounters();
                List<CourseUnitCounterItems> LoeschitemsAdditionalCounters = countUntouched.data.Where(x => !string.IsNullOrEmpty(x.RepGuidNMKurseTeilnehmer)).ToList();
                foreach (var item in LoeschitemsAdditionalCounters)
                {
                    countUntouched.data.Remove(item);
                }
                teil.setCourseUnitCounters(countUntouched);
                teil.Save();
                return;
            }
            // The course entries are read through a separate unit of work, while the counters are
            // stored through the participant's own Save.
            using (UnitOfWork uow = globaleWerte.Instance().dbConnect.GetNewUnitOfWork())
            {
                XPQuery<tblNMKurseTeilnehmer> allKTs = new XPQuery<tblNMKurseTeilnehmer>(uow);
                var itemColl = from c in allKTs
                               where c.RefIDtblTeilnehmer.TNID == teil.TNID
                               select c;
                CourseUnitCounter counterForTN = teil.getCourseUnitCounters();
                foreach (tblNMKurseTeilnehmer item in itemColl)
                {
                    CourseUnitCounterItems counterItem;
                    // An existing item is matched by RepGuidNMKurseTeilnehmer. Matching entries
                    // are updated in place, so rerunning the method does not create duplicates,
                    // and only unmatched entries get a new item with creation data.
                    CourseUnitCounterItems deleteCounterItem = counterForTN.data.Where(c => c.RepGuidNMKurseTeilnehmer == item.repGuid).FirstOrDefault();
                    if (deleteCounterItem == null) counterItem = new CourseUnitCounterItems();
                    else counterItem = deleteCounterItem;
                    counterItem.IsForSummarizing = true;
                    counterItem.AdditionalNote = item.Note;
                    counterItem.originalVAlue = item.RefIDtblKursTimeline.CreditPointsAssignedToThatLesson;
                    // Attendance is divided by 100, for example 80 becomes 0.8.
                    counterItem.percentageOfAttendance = item.AttendanceInPercent / 100;
                    counterItem.courseUnits = item.RefIDtblKursTimeline.CreditPointsAssignedToThatLesson;
                    if (deleteCounterItem == null)
                    {
                        counterItem.createdBy = frm_login.Instance().User;
                        counterItem.createdOn = DateTime.Now;
                    }
                    else
                    {
                        counterItem.LastModifiedBy = frm_login.Instance().User;
                        counterItem.LastModifiedOn = DateTime.Now;
                    }
                    counterItem.Selector = CourseUnitCounterItems.AddOrSubtractChooser.Add;
                    counterItem.CreationSource = CourseUnitCounterItems.creationSource.Calculated;
                    counterItem.firstCourseDate = item.RefIDtblKursTimeline.StartTime;
                    counterItem.GuidIDFromCourse = item.RefIDtblKursTimeline.GuidKursID.GuidKursID.ToString();
                    counterItem.uniqueCourseItemtifier = item.RefIDtblKursTimeline.Kursnummer + " " + item.RefIDtblKursTimeline.DisplayedKursName;
                    counterItem.RepGuidNMKurseTeilnehmer = item.repGuid;
                    // The description is only set for team leaders, so an existing item keeps any
                    // earlier description when the entry is no longer a team leader.
                    if (item.Teamleiter) counterItem.AdditionalDescription = "Vortragender";
                    if (deleteCounterItem == null)
                        counterForTN.data.Add(counterItem);
                }
                 // Items whose course entry no longer exists are kept in this branch, because the
                 // loop only updates or adds items.
                 teil.setCourseUnitCounters(counterForTN);
                teil.Save();
            }
        }
    }
}
