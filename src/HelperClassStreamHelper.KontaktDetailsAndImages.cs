/*
 * Static helpers in a partial class. The largest part merges contact data from an online
 * registration (webanmeldung) or a registration form (tblAnmeldeformular) into a participant's
 * contact entries. When the participant has no entries, it creates a fixed set; otherwise it asks,
 * per changed value, whether to overwrite it. Each created or updated entry is saved at once, and
 * with replication on a replication record is written through setReplikationsEintraege. The rest
 * are separate utilities: course timeline counts and dates, a room-change dialog, cash appointment
 * reloads through the CashLoaders singleton, image loading, VAT and currency strings, month
 * boundaries, zip extraction, superior lookup and Base64 file reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Globalization;
using DevExpress.Xpo;
using Itenso.TimePeriod;
using K3Daten.Data;
using DevExpress.Xpo.DB;
using K3.classes;
using Google.Apis.Translate.v2;
using Google.Cloud.Translation.V2;
using Newtonsoft.Json;

using K3Daten.helperForms;
using DevExpress.XtraEditors;

using System.Resources;
using Login;
namespace K3Daten
{
    #region Klasse für Handling von Streams (Bilder etc.)
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Copies phone, business phone, mobile, e-mail and health insurer values from an online
        /// registration into the participant's contact entries; window owns the confirmation boxes.
        /// Entries are matched only by their methodName label, so an entry whose label is not
        /// listed in the switch below never takes a value from the registration.
        /// </summary>
        public static void changeKontaktDetails(tblTeilnehmer te, webanmeldung an, string nameDesKunden, System.Windows.Forms.IWin32Window window)
        {
            // With no entries yet, six are created in this order: Telefon Privat, Telefon
            // geschäftlich, the mobile entry, eMail, Fax and Krankenkasse. No prompt is shown in
            // this branch.
            if (te.TeilnehmerKontaktDetails.Count == 0)
            {
                tblContactDetails cd = new tblContactDetails();
                // Null and empty registration values both become an empty string, so every entry
                // created here has non-null content.
                if (!string.IsNullOrEmpty(an.Telefon))
                {
                    cd.itemContent = an.Telefon;
                }
                else
                {
                    cd.itemContent = string.Empty;
                }
                cd.methodName = "Telefon Privat";
                cd.RefTotblTeilnehmerCD = te;
                // Each entry is saved before it is added to the participant's collection and
                // before its replication record is written.
                cd.Save();
                te.TeilnehmerKontaktDetails.Add(cd);
                // With replication on, the entry gets a new repGuid and a toAdd record keyed by
                // that guid; with replication off, repGuid is not touched.
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cd.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cd.repGuid, null);
                }
                cd = new tblContactDetails();
                if (!string.IsNullOrEmpty(an.Telefon2))
                {
                    cd.itemContent = an.Telefon2;
                }
                else
                {
                    cd.itemContent = string.Empty; ;
                }
                cd.methodName = "Telefon geschäftlich";
                cd.RefTotblTeilnehmerCD = te;
                cd.Save();
                te.TeilnehmerKontaktDetails.Add(cd);
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cd.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cd.repGuid, null);
                }
                cd = new tblContactDetails();
                if (!string.IsNullOrEmpty(an.Handy))
                {
                    cd.itemContent = an.Handy;
                }
                else
                {
                    cd.itemContent = string.Empty;
                }
                // The mobile label depends on the customer name: if it contains "musterkunde" in
                // any letter case (lowered with the current culture), the entry is labelled Natel,
                // otherwise Mobil. A null or empty name gives Mobil. Both labels are handled by
                // the update branch below.
                if (!string.IsNullOrEmpty(nameDesKunden) && nameDesKunden.ToLower().Contains("musterkunde"))
                    cd.methodName = "Natel";
                else cd.methodName = "Mobil";
                cd.RefTotblTeilnehmerCD = te;
                cd.Save();
                te.TeilnehmerKontaktDetails.Add(cd);
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cd.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cd.repGuid, null);
                }
                cd = new tblContactDetails();
                if (!string.IsNullOrEmpty(an.Email))
                {
                    cd.itemContent = an.Email;
                }
                else
                {
                    cd.itemContent = string.Empty;
                }
                cd.methodName = "eMail";
                cd.RefTotblTeilnehmerCD = te;
                cd.Save();
                te.TeilnehmerKontaktDetails.Add(cd);
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cd.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cd.repGuid, null);
                }
                // The Fax entry never takes a value from the registration; it is always created
                // with empty content.
                tblContactDetails cdFax = new tblContactDetails();
                cdFax.itemContent = string.Empty;
                cdFax.methodName = "Fax";
                cdFax.RefTotblTeilnehmerCD = te;
                cdFax.Save();
                te.TeilnehmerKontaktDetails.Add(cdFax);
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cdFax.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cdFax.repGuid, null);
                }
                //Krankenkassenstuff einfügen immer
                cd = new tblContactDetails();
                // The Krankenkasse entry is filled from the registration only here. The update
                // branch has no case for this label, so later registrations do not change it.
                if (!string.IsNullOrEmpty(an.Krankenkasse))
                {
                    cd.itemContent = an.Krankenkasse;
                }
                else
                {
                    cd.itemContent = string.Empty;
                }
                cd.methodName = "Krankenkasse";
                cd.RefTotblTeilnehmerCD = te;
                cd.Save();
                te.TeilnehmerKontaktDetails.Add(cd);
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cd.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cd.repGuid, null);
                }
            }
            else
            {
                // For existing entries, each one with a non-empty label is compared with the
                // registration. Entries without a label are skipped entirely and are not saved.
                foreach (tblContactDetails c in te.TeilnehmerKontaktDetails)
                {
                    if (!string.IsNullOrEmpty(c.methodName))
                    {
                        switch (c.methodName)
                        {
                            case "Telefon Privat":
                                // A stored empty value is replaced without asking, untrimmed, and
                                // even by null when the registration field is null. A stored
                                // non-empty value is replaced only after the user answers Yes.
                                if (!string.IsNullOrEmpty(c.itemContent))
                                {
                                    // Both sides are trimmed before the comparison, so values that
                                    // differ only in surrounding spaces cause no prompt.
                                    // A null an.Telefon causes no prompt and keeps the stored value.
                                    if (an.Telefon != null && c.itemContent.Trim() != an.Telefon.Trim())
                                    {
                                        // The message shows the new registration value first and
                                        // the stored value second; answering No keeps the stored
                                        // value.
                                        if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Telefongeaendert,
                                            an.Telefon, c.itemContent), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                                            c.itemContent = an.Telefon.Trim();
                                    }
                                }
                                else c.itemContent = an.Telefon;
                                break;
                            case "Telefon geschäftlich":
                                if (!string.IsNullOrEmpty(c.itemContent))
                                {
                                    // The business phone follows the same rule: trimmed
                                    // comparison, a prompt, and on Yes the trimmed registration
                                    // value.
                                    if (an.Telefon2 != null && c.itemContent.Trim() != an.Telefon2.Trim())
                                    {
                                        if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Geschaeftstelgeaendert,
                                            an.Telefon2, c.itemContent), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                                            c.itemContent = an.Telefon2.Trim();
                                    }
                                }
                                else c.itemContent = an.Telefon2;
                                break;
                            // Natel and Mobil/Handy entries are all filled from the registration's
                            // Handy field, so a participant with both labels gets the same number
                            // in each.
                            case "Natel":
                                if (!string.IsNullOrEmpty(c.itemContent))
                                {
                                    if (an.Handy != null && c.itemContent.Trim() != an.Handy.Trim())
                                    {
                                        if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Handynummergeaendert,
                                            an.Handy, c.itemContent), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                                            c.itemContent = an.Handy.Trim();
                                    }
                                }
                                else c.itemContent = an.Handy;
                                break;
                            case "Mobil":
                            // Mobil and Handy share one branch, with the same prompt text as
                            // Natel.
                            case "Handy":
                                if (!string.IsNullOrEmpty(c.itemContent))
                                {
                                    if (an.Handy != null && c.itemContent.Trim() != an.Handy.Trim())
                                    {
                                        if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Handynummergeaendert,
                                            an.Handy, c.itemContent), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                                            c.itemContent = an.Handy.Trim();
                                    }
                                }
                                else c.itemContent = an.Handy;
                                break;
                            case "eMail":
                            case "Email":
                            // The label "EMail:", with its trailing colon, is matched literally
                            // alongside "eMail" and "Email". The match is case-sensitive, so a
                            // label such as "EMAIL" falls to the default case.
                            case "EMail:":
                                if (!string.IsNullOrEmpty(c.itemContent))
                                {
                                    if (an.Email != null && c.itemContent.Trim() != an.Email.Trim())
                                    {
                                        if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Emailgeaendert,
                                            an.Email, c.itemContent), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            try
                                            {
                                                // On Yes, the mailing list entry for this
                                                // participant is set to the new address, lower-cased
                                                // and trimmed, before the contact entry changes. Any
                                                // exception from the store is swallowed, so the
                                                // contact entry is still updated.
                                                centralTempDataStore.Instance().mailingList[te] = an.Email.ToLower().Trim();
                                            }
                                            catch
                                            {

                                            }
                                            // The contact entry gets the trimmed address in its
                                            // original case, unlike the lower-cased mailing list
                                            // value.
                                            c.itemContent = an.Email.Trim();
                                        }
                                    }
                                }
                                else c.itemContent = an.Email;
                                break;
                            // Other labels, such as Fax and Krankenkasse, keep their content but
                            // still reach the replication step and save below.
                            default:
                                break;
                        }
                        // Every labelled entry gets a toUpdate replication record under the
                        // repGuid it already has, and is saved, whether or not its content
                        // changed.
                        if (globaleWerte.Instance().nutzeReplikation)
                        {
                            setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toUpdate, c.repGuid, null);
                        }
                        c.Save();
                    }
                }
            }

            // Immer am Ende Kontaktdetails sortieren
            te.SetContactDetailsOrderFromConfig();
        }
        /// <summary>
        /// Same merge as the overload above, with the data taken from a registration form record
        /// instead of an online registration. The created entries, labels, prompts and replication
        /// steps are the same.
        /// </summary>
        public static void changeKontaktDetails(tblTeilnehmer te, tblAnmeldeformular an, string nameDesKunden, System.Windows.Forms.IWin32Window window)
        {
            // With no entries yet, the same six entries are created, saved and added one after
            // another.
            if (te.TeilnehmerKontaktDetails.Count == 0)
            {
                tblContactDetails cd = new tblContactDetails();
                if (!string.IsNullOrEmpty(an.Telefon))
                {
                    cd.itemContent = an.Telefon;
                }
                else
                {
                    cd.itemContent = string.Empty;
                }
                cd.methodName = "Telefon Privat";
                cd.RefTotblTeilnehmerCD = te;
                cd.Save();
                te.TeilnehmerKontaktDetails.Add(cd);
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cd.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cd.repGuid, null);
                }
                cd = new tblContactDetails();
                if (!string.IsNullOrEmpty(an.Telefon2))
                {
                    cd.itemContent = an.Telefon2;
                }
                else
                {
                    cd.itemContent = string.Empty; ;
                }
                cd.methodName = "Telefon geschäftlich";
                cd.RefTotblTeilnehmerCD = te;
                cd.Save();
                te.TeilnehmerKontaktDetails.Add(cd);
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cd.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cd.repGuid, null);
                }
                cd = new tblContactDetails();
                if (!string.IsNullOrEmpty(an.Handy))
                {
                    cd.itemContent = an.Handy;
                }
                else
                {
                    cd.itemContent = string.Empty;
                }
                // The musterkunde check decides Natel versus Mobil here too; it only affects newly
                // created entries.
                if (!string.IsNullOrEmpty(nameDesKunden) && nameDesKunden.ToLower().Contains("musterkunde"))
                    cd.methodName = "Natel";
                else cd.methodName = "Mobil";
                cd.RefTotblTeilnehmerCD = te;
                cd.Save();
                te.TeilnehmerKontaktDetails.Add(cd);
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cd.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cd.repGuid, null);
                }
                cd = new tblContactDetails();
                if (!string.IsNullOrEmpty(an.Email))
                {
                    cd.itemContent = an.Email;
                }
                else
                {
                    cd.itemContent = string.Empty;
                }
                cd.methodName = "eMail";
                cd.RefTotblTeilnehmerCD = te;
                cd.Save();
                te.TeilnehmerKontaktDetails.Add(cd);
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cd.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cd.repGuid, null);
                }
                // Fax is again created empty, whatever the form contains.
                tblContactDetails cdFax = new tblContactDetails();
                cdFax.itemContent = string.Empty;
                cdFax.methodName = "Fax";
                cdFax.RefTotblTeilnehmerCD = te;
                cdFax.Save();
                te.TeilnehmerKontaktDetails.Add(cdFax);
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cdFax.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cdFax.repGuid, null);
                }
                //Krankenkassenstuff einfügen immer
                cd = new tblContactDetails();
                // The health insurer value comes from the form, or an empty string when it is
                // missing. The update branch below does not touch it again.
                if (!string.IsNullOrEmpty(an.Krankenkasse))
                {
                    cd.itemContent = an.Krankenkasse;
                }
                else
                {
                    cd.itemContent = string.Empty;
                }
                cd.methodName = "Krankenkasse";
                cd.RefTotblTeilnehmerCD = te;
                cd.Save();
                te.TeilnehmerKontaktDetails.Add(cd);
                if (globaleWerte.Instance().nutzeReplikation)
                {
                    cd.repGuid = getGuid();
                    setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toAdd, cd.repGuid, null);
                }
            }
            else
            {
                // In the update path, only entries with a label are visited, replicated and saved.
                foreach (tblContactDetails c in te.TeilnehmerKontaktDetails)
                {
                    if (!string.IsNullOrEmpty(c.methodName))
                    {
                        switch (c.methodName)
                        {
                            case "Telefon Privat":
                                // An empty stored value is overwritten without a prompt by the
                                // form value as it is, null included.
                                if (!string.IsNullOrEmpty(c.itemContent))
                                {
                                    // Values are compared after trimming. A null field on the form
                                    // causes no prompt and keeps the stored value.
                                    if (an.Telefon != null && c.itemContent.Trim() != an.Telefon.Trim())
                                    {
                                        if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Telefongeaendert,
                                            an.Telefon, c.itemContent), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                                            c.itemContent = an.Telefon.Trim();
                                    }
                                }
                                else c.itemContent = an.Telefon;
                                break;
                            case "Telefon geschäftlich":
                                if (!string.IsNullOrEmpty(c.itemContent))
                                {
                                    if (an.Telefon2 != null && c.itemContent.Trim() != an.Telefon2.Trim())
                                    {
                                        if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Geschaeftstelgeaendert,
                                            an.Telefon2, c.itemContent), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                                            c.itemContent = an.Telefon2.Trim();
                                    }
                                }
                                else c.itemContent = an.Telefon2;
                                break;
                            case "Natel":
                                if (!string.IsNullOrEmpty(c.itemContent))
                                {
                                    if (an.Handy != null && c.itemContent.Trim() != an.Handy.Trim())
                                    {
                                        if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Handynummergeaendert,
                                            an.Handy, c.itemContent), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                                            c.itemContent = an.Handy.Trim();
                                    }
                                }
                                else c.itemContent = an.Handy;
                                break;
                            case "Mobil":
                            case "Handy":
                                if (!string.IsNullOrEmpty(c.itemContent))
                                {
                                    if (an.Handy != null && c.itemContent.Trim() != an.Handy.Trim())
                                    {
                                        if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Handynummergeaendert,
                                            an.Handy, c.itemContent), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                                            c.itemContent = an.Handy.Trim();
                                    }
                                }
                                else c.itemContent = an.Handy;
                                break;
                            case "eMail":
                            case "Email":
                            // These are the same three e-mail labels as above, compared
                            // case-sensitively.
                            case "EMail:":
                                if (!string.IsNullOrEmpty(c.itemContent))
                                {
                                    if (an.Email != null && c.itemContent.Trim() != an.Email.Trim())
                                    {
                                        if (XtraMessageBox.Show(window, string.Format(TranslationStrings.TLS_Emailgeaendert,
                                            an.Email, c.itemContent), TranslationStrings.TLS_MessageBoxTitleQ, System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            // A failure while writing the mailing list entry is
                                            // ignored, and the trimmed address is stored
                                            // regardless.
                                            try
                                            {
                                                centralTempDataStore.Instance().mailingList[te] = an.Email.ToLower().Trim();
                                            }
                                            catch
                                            {

                                            }
                                            c.itemContent = an.Email.Trim();
                                        }
                                    }
                                }
                                else c.itemContent = an.Email;
                                break;
                            default:
                                break;
                        }
                        // The toUpdate record and the save run for every labelled entry on each
                        // call.
                        if (globaleWerte.Instance().nutzeReplikation)
                        {
                            setReplikationsEintraege(replikationsStatus.propClass.clsTblCD, replikationsStatus.repStatus.toUpdate, c.repGuid, null);
                        }
                        c.Save();
                    }
                }
            }

            // Immer am Ende Kontaktdetails sortieren
            te.SetContactDetailsOrderFromConfig();
        }
        /// <summary>
        /// Counts the entries of the main entry's KursTimeLine collection in memory; an empty
        /// timeline gives 0.
        /// </summary>
        public static int getRealAnzahlKursEinheiten(tblKursTimelineMainEntry guid, Session ses)
        {
            DateTime minDate = new DateTime();
            minDate = DateTime.MinValue;

            return (from k in guid.KursTimeLine
                    select k).Count();
        }
        /// <summary>
        /// Returns the latest StartTime among the timeline entries. Enumerable.Max over DateTime
        /// throws InvalidOperationException on an empty timeline, so callers need at least one
        /// entry.
        /// </summary>
        public static DateTime getRealLastDateTimeline(tblKursTimelineMainEntry guid, Session ses)
        {
            DateTime minDate = new DateTime();
            minDate = DateTime.MinValue;
            return guid.KursTimeLine.Max(x => x.StartTime);
        }
        /// <summary>
        /// UnitOfWork overload with the same result as the Session version: the largest StartTime,
        /// and an exception when the timeline is empty.
        /// </summary>
        public static DateTime getRealLastDateTimeline(tblKursTimelineMainEntry guid, DevExpress.Xpo.UnitOfWork ses)
        {
            DateTime minDate = new DateTime();
            minDate = DateTime.MinValue;
            return guid.KursTimeLine.Max(x => x.StartTime);
        }

        /// <summary>
        /// Returns the earliest StartTime among the timeline entries. As with the maximum, Min
        /// throws when the timeline has no entries.
        /// </summary>
        public static DateTime getRealFirstDateTimeline(tblKursTimelineMainEntry guid, Session ses)
        {
            DateTime minDate = new DateTime();
            minDate = DateTime.MinValue;
            return guid.KursTimeLine.Min(x => x.StartTime);
        }
        /// <summary>
        /// UnitOfWork overload of the earliest StartTime, with the same empty-timeline
        /// precondition.
        /// </summary>
        public static DateTime getRealFirstDateTimeline(tblKursTimelineMainEntry guid, DevExpress.Xpo.UnitOfWork ses)
        {
            DateTime minDate = new DateTime();
            minDate = DateTime.MinValue;
            return guid.KursTimeLine.Min(x => x.StartTime);
        }
        /// <summary>
        /// Lets the user pick another room for one appointment. On OK it stores both the room and
        /// the location that room belongs to; a null appointment returns at once.
        /// </summary>
        public static void changeTerminKursOrt(tblKursTimeline kt)
        {
            if (kt == null)
                return;
            Session ses = kt.Session;
            // The appointment is reloaded from the database first, so the dialog and the later
            // save work on the currently stored values.
            ses.Reload(kt);
            DropDownDecision dd = new DropDownDecision();
            // The query is enumerated twice, once to fill the list and once to find the choice,
            // and each loop runs it against the session.
            XPQuery<tblKursortDetails> xmd = new XPQuery<tblKursortDetails>(kt.Session);

            string currentSelected = string.Empty;
            // The list shows DisplayName values. The current room's name becomes the preselected
            // item, and stays empty when no room matches.
            foreach (tblKursortDetails kd in xmd)
            {
                dd.comboList.Add(kd.DisplayName);
                if (kd == kt.KursRaumID)
                    currentSelected = kd.DisplayName;
            }
            dd.loadForm();
            dd.selectSelectedValue(currentSelected);
            // Any result other than OK leaves the appointment unchanged and unsaved.
            if (dd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string verbindungsid = dd.selectedValue;
                foreach (tblKursortDetails kd in xmd)
                {
                    // The chosen text is compared with both DisplayNameKomplett and DisplayName.
                    // The first room that matches wins, so two rooms with the same name cannot be
                    // told apart here.
                    if (kd.DisplayNameKomplett == verbindungsid || kd.DisplayName == verbindungsid)
                    {
                        // KursOrtID is taken from the room's own location reference, so the stored
                        // room and location belong together.
                        kt.KursOrtID = kd.refTotblKurstandorte;
                        kt.KursRaumID = kd;
                        if (globaleWerte.Instance().nutzeReplikation)
                        {
                            setReplikationsEintraege(replikationsStatus.propClass.clsTblKT, replikationsStatus.repStatus.toUpdate, kt.repGuid, null);
                        }
                        kt.Save();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Funktion wird aus cashFormouterCashtermine aufgerufen 
        /// wird ersetzt...behalte aber im Auge gewisse einheiten müssen updated werden
        /// </summary>
        /// <param name="list"></param>
        public static void handleCashTermineOnShowFinanzenFunction(List<tblTarifeTeilnehmer> list)
        {
            // Cash wrappers are indexed by AutoIDCashTermin; when ids repeat, the first wrapper in
            // the list is kept.
            Dictionary<int, cashTermineWrapper> didi = new Dictionary<int, cashTermineWrapper>();
            foreach (cashTermineWrapper s in CashLoaders.Instance().cashWrapperList)
            {
                if (!didi.ContainsKey(s.AutoIDCashTermin))
                    didi.Add(s.AutoIDCashTermin, s);
            }
            foreach (tblTarifeTeilnehmer t in list)
            {
                // Null tariffs in the list are skipped.
                if (t != null)
                {
                    // Looks for the first cash wrapper that refers to this tariff. FirstOrDefault
                    // yields 0 when there is none, and that sends the tariff to the loader below.
                    int ctCount = (from c in CashLoaders.Instance().cashWrapperList
                                   where c.Datensatz.ReferenzTeilnehmerTarif != null
                                   && c.Datensatz.ReferenzTeilnehmerTarif.AutoIDNMTeilnehmerTarife == t.AutoIDNMTeilnehmerTarife
                                   select c.AutoIDCashTermin).FirstOrDefault();
                    // Tariffs that already have a wrapper with a positive id are left alone.
                    if (ctCount > 0)
                    {
                    }
                    else
                    {
                        // Only tariffs with no loaded cash appointments get them loaded, with the
                        // id dictionary passed along.
                        CashLoaders.Instance().loadTarifAssociatedCashTermine(t, didi);
                    }

                }
            }
        }
        /// <summary>
        /// Funktion wird aus cashFormouterCashtermine aufgerufen 
        /// </summary>
        public static void handleCashTermineOnShowFinanzenFunction()
        {
            // Reads the highest AutoIDCashTermin in the table through the default XPO session.
            XPQuery<tblCashTermine> xpct = new XPQuery<tblCashTermine>(XpoDefault.Session);
            var max = xpct.Max(c => c.AutoIDCashTermin);
            // A difference from the value held in anzCashTermine triggers loading of the
            // additional appointments. Example: 120 held and 123 as maximum call
            // loadAdditionalCashTermine; 123 and 123 do nothing.
            if (max != CashLoaders.Instance().anzCashTermine)
            {
                CashLoaders.Instance().loadAdditionalCashTermine();
                // The reloadCashData check state is flipped rather than set, so each detected
                // difference changes its Checked value, whatever the previous state was.
                if (!CashLoaders.Instance().reloadCashData.Checked)
                    CashLoaders.Instance().reloadCashData.Checked = true;
                else CashLoaders.Instance().reloadCashData.Checked = false;
                return;
            }
        }

        /// <summary>
        /// Returns the distinct participants of the course given by guid, as mapped by
        /// procHelper.dtMapDistinctTeilnehmer.
        /// </summary>
        public static List<DataRepresentationParticipantslist> loadDistinctTeilnehmer(Guid guid, bool schonAbgelaufen)
        {
            List<DataRepresentationParticipantslist> drpl = procHelper.dtMapDistinctTeilnehmer(guid);
            // Only when schonAbgelaufen is true is each row given the booking note and tariff id
            // of its participant tariff. Rows with no matching tariff keep their values.
            if (schonAbgelaufen)
            {
                foreach (DataRepresentationParticipantslist drp in drpl)
                {
                    // The lookup builds a Guid from GuidKursID and passes the participant id as
                    // text; one lookup runs per row.
                    tblTarifeTeilnehmer teilnehmerTarif = dbLookUp.getTarifByIDAndTNID(new Guid(drp.GuidKursID), drp.TNID.ToString());
                    if (teilnehmerTarif != null)
                    {
                        drp.Buchungsvermerk = teilnehmerTarif.Buchungsvermerk;
                        drp.AutoIDNMTeilnehmerTarife = teilnehmerTarif.AutoIDNMTeilnehmerTarife;
                    }
                }
            }
            return drpl;
        }
        /// <summary>
        /// Returns midnight on the first day of the given date's month; the time of day is dropped.
        /// </summary>
        public static DateTime GetFirstDayOfMonth(DateTime givenDate)
        {
            return new DateTime(givenDate.Year, givenDate.Month, 1);
        }

        /// <summary>
        /// Opens the resource at FilePath with any URI WebRequest supports and decodes it as an
        /// image. It returns the bytes produced by imageToByteArray, so the result is a re-encoding
        /// rather than the raw response. Content that is not an image makes Image.FromStream throw
        /// ArgumentException.
        /// </summary>
        public static byte[] GetByteArray(string FilePath)
        {
            Byte[] imageBytes;
            WebRequest requestPic = WebRequest.Create(FilePath);
            WebResponse responsePic = requestPic.GetResponse();
            Stream streamPic = responsePic.GetResponseStream();
            Image imgPerson = Image.FromStream(streamPic);
            imageBytes = HelperClassStreamHelper.imageToByteArray(imgPerson);
            // The stream is closed only after the bytes are produced, because the decoded image
            // may still read from it.
            streamPic.Close();

            return imageBytes;
        }
        /// <summary>
        /// Same request as GetByteArray, but the image is returned directly. Its response stream is
        /// left open, since GDI+ may read from that stream while the image is in use.
        /// </summary>
        public static Image GetImage(string FilePath)
        {
            WebRequest requestPic = WebRequest.Create(FilePath);
            WebResponse responsePic = requestPic.GetResponse();
            Stream streamPic = responsePic.GetResponseStream();
            Image imgPerson = Image.FromStream(streamPic);
            return imgPerson;
        }
        /// <summary>
        /// Holt aus der Datenbank den 
        /// User mit dem entsprechenden Benutzernamen....
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static tblTeilnehmer GetUserByLogin(string userName, Session ses)
        {
            // The username comparison is exact and runs in the database query.
            XPQuery<tblTeilnehmer> users = new XPQuery<tblTeilnehmer>(ses);
            var t = users.Where(c => c.SNUsername == userName);
            // Count and FirstOrDefault each run the query. No match gives null; with several
            // matching usernames, whichever row the database returns first is used.
            if (t.Count() == 0)
                return null;
            else return t.FirstOrDefault();

        }

        /// <summary>
        /// Decodes image bytes. A null array makes the MemoryStream constructor throw
        /// ArgumentNullException, and bytes that are not an image make Image.FromStream throw
        /// ArgumentException.
        /// </summary>
        public static Image byteArrayToImage(byte[] byteArrayIn)
        {
            // The MemoryStream stays open, because disposing it after Image.FromStream can make
            // later use of the returned image fail in GDI+.
            MemoryStream ms = new MemoryStream(byteArrayIn);
            {
                Image returnImage = Image.FromStream(ms);
                return returnImage;
            }
        }
        /// <summary>
        /// Loads an image from a file path and returns a copy held in memory instead of in the
        /// file.
        /// </summary>
        public static Image byteArrayToImage_FixedGDIerror(string fileName)
        {
            try
            {
                // The Bitmap holds the file open until it is disposed. Copying it into a
                // MemoryStream as BMP lets the using block release the file while the returned
                // image lives on the memory copy.
                using (Bitmap bm = new Bitmap(fileName))
                {
                    MemoryStream ms = new MemoryStream();
                    bm.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    return Image.FromStream(ms);
                }
            }
            catch
            {
                // Any failure, such as a missing file or unreadable image, increments the shared
                // errorcounter, writes the count to the console and returns null, so callers must
                // handle null.
                errorcounter++;
                Console.WriteLine("Bild Streamhelper Fehler Nr: " + errorcounter.ToString()); ;
                return null;
            }
        }
        /// <summary>
        /// Requests the Facebook Graph profile picture for the given id and returns the address the
        /// request ended at.
        /// </summary>
        public static string GetPictureUrl(string faceBookId)
        {
            WebResponse response = null;
            string pictureUrl = string.Empty;
            try
            {
                WebRequest request = WebRequest.Create(string.Format("https://graph.facebook.com/{0}/picture", faceBookId));
                response = request.GetResponse();
                // ResponseUri is the final address after automatic redirects, not the requested
                // graph address.
                pictureUrl = response.ResponseUri.ToString();
            }
            catch (Exception ex)
            {
                // Any failure is swallowed, and the method then returns an empty string.
                string msg = ex.Message;
            }
            finally
            {
                // The response is closed whether the request succeeded or not.
                if (response != null)
                    response.Close();
            }
            return pictureUrl;
        }
        /// <summary>
        /// Only in the flat-rate mode sig is the rate replaced: commas become dots, the text is
        /// parsed invariantly, and any rate above 0.01 becomes the fixed string "8,1". Example:
        /// "5,5" parses to 5.5 and returns "8,1", while "0" stays "0". In other modes the input is
        /// returned unparsed.
        /// </summary>
        public static string getAlternativeVATString(string ust)
        {
            if (publicProperties.Instance().PropertiesClass.NutzePauschaleVersteuerungsberechnung == KursOrganizer.CProperties.pauschalVersteuerung.sig)
            {
                string convertString = ust.Replace(",", ".");
                // Non-numeric input throws FormatException. Text with both group and decimal
                // separators, such as "1.000,5", also fails after the replace.
                Decimal toPercent = Convert.ToDecimal(convertString, System.Globalization.CultureInfo.InvariantCulture);
                if (toPercent > Convert.ToDecimal(0.01))
                {
                    return "8,1";
                }
                else return ust;

            }
            else return ust;
        }
        /// <summary>
        /// Numeric counterpart of getAlternativeVATString. The input is parsed in every mode, so
        /// invalid text throws even when sig mode is off. Example in sig mode: "5,5" gives 8.1 and
        /// "0,00" gives 0; outside sig mode, "5,5" gives 5.5.
        /// </summary>
        public static Decimal getAlternativeVATValue(string ust)
        {
            string convertString = ust.Replace(",", ".");
            Decimal toPercent = Convert.ToDecimal(convertString, System.Globalization.CultureInfo.InvariantCulture);
            if (publicProperties.Instance().PropertiesClass.NutzePauschaleVersteuerungsberechnung == KursOrganizer.CProperties.pauschalVersteuerung.sig)
            {
                if (toPercent > Convert.ToDecimal(0.01))
                {
                    return Convert.ToDecimal(8.1);
                }
                else return toPercent;

            }
            else return toPercent;
        }

        /// <summary>
        /// Formats the price with two decimals, then a space, then the currency symbol of the
        /// region named by CountryCode. Example: 12.5 becomes "12.50" followed by the symbol. F2
        /// uses the current culture's decimal separator, and an unknown region code makes
        /// RegionInfo throw ArgumentException.
        /// </summary>
        public static string getCurValue(decimal Preis, string CountryCode)
        {
            RegionInfo regionInfoUK = new RegionInfo(CountryCode);

            string result = string.Format("{0} {1}",
              string.Format("{0:F2}", Preis),
              regionInfoUK.CurrencySymbol);
            return result;
        }
        /// <summary>
        /// Same as getCurValue, but the symbol comes before the amount, separated by a space.
        /// </summary>
        public static string getCurValueFirst(decimal Preis, string CountryCode)
        {
            RegionInfo regionInfoUK = new RegionInfo(CountryCode);

            string result = string.Format("{0} {1}",
              regionInfoUK.CurrencySymbol,
              string.Format("{0:F2}", Preis));

            return result;
        }

        /// <summary>
        /// Goes to the first of the month, adds one month and subtracts one day. Example: any day
        /// in February of a leap year gives February 29 at midnight. For December, AddMonths rolls
        /// into January of the next year before the subtraction.
        /// </summary>
        public static DateTime GetTheLastDayOfMonth(DateTime givenDate)
        {
            DateTime oneDayIntoNextMonth = GetFirstDayOfMonth(givenDate);
            oneDayIntoNextMonth = oneDayIntoNextMonth.AddMonths(1);

            TimeSpan oneDay = new TimeSpan(1, 0, 0, 0, 0);
            return oneDayIntoNextMonth.Subtract(oneDay);
        }
        /// <summary>
        /// Uses the same steps as GetTheLastDayOfMonth, and so returns the last day of the given
        /// date's month at midnight.
        /// </summary>
        public static DateTime GetTheLastDayOfMonthBefore(DateTime givenDate)
        {
            DateTime oneDayIntoNextMonth = GetFirstDayOfMonth(givenDate);
            oneDayIntoNextMonth = oneDayIntoNextMonth.AddMonths(1);

            TimeSpan oneDay = new TimeSpan(1, 0, 0, 0, 0);
            return oneDayIntoNextMonth.Subtract(oneDay);
        }
        /// <summary>
        /// Extracts the entries of the zip file into pathToExtract; the archive is disposed when
        /// the using block ends.
        /// </summary>
        public static void UnzipArchive(string pathToZipArchive, string pathToExtract)
        {
            using (DevExpress.Compression.ZipArchive archive = DevExpress.Compression.ZipArchive.Read(pathToZipArchive))
            {
                foreach (DevExpress.Compression.ZipItem itm in archive)
                {
                    // Each entry name is resolved against the target folder. Entries whose full
                    // path falls outside it, such as names starting with "..\", are skipped
                    // instead of extracted.
                    string target = Path.GetFullPath(Path.Combine(pathToExtract, itm.Name));
                    // The folder path gets exactly one trailing separator before the prefix test,
                    // so a sibling folder such as out2 does not count as lying under out. The
                    // comparison ignores case.
                    if (!target.StartsWith(Path.GetFullPath(pathToExtract).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                        continue;
                    // Extract receives the folder, not target; target serves only the containment
                    // test.
                    itm.Extract(pathToExtract);
                }
            }
        }
        /// <summary>
        /// Wenn ein searchForSuperiorRelationText-String vorhanden ist, wird
        /// auf die items darin gesucht....dieser String muss mit semicolons 
        /// voneinander getrennten sein. Sonst wird der Vorgesetzte anhand der 
        /// in den Optionen definierten Beziehungseigenschaften gesucht.
        /// </summary>
        /// <param name="teilnehmer"></param>
        /// <param name="session"></param>
        /// <param name="searchForSuperiorRelationText"></param>
        /// <returns></returns>
        public static tblTeilnehmer getSuperiorData(tblTeilnehmer teilnehmer, Session session, string searchForSuperiorRelationText)
        {
            // Finds a participant's superior by relationship label. A null participant or an empty
            // label list gives null.
            List<string> searchForSuperiorRelationTextList;
            tblTeilnehmer rstn = null;
            if (teilnehmer == null)
                return null;
            XPQuery<tblTeilnehmer> teilnehmerpq = new XPQuery<tblTeilnehmer>(session);
            searchForSuperiorRelationTextList = new List<string>();
            if (!string.IsNullOrEmpty(searchForSuperiorRelationText))
            {
                searchForSuperiorRelationTextList = convertToList(searchForSuperiorRelationText);
            }
            else
            {
                searchForSuperiorRelationTextList = convertToList(publicProperties.Instance().PropertiesClass.VorgesetztenDefinitionBeziehungseigenschaften);
            }
            if (searchForSuperiorRelationTextList.Count == 0)
                return null;
            var t = teilnehmerpq.Where(c => c.GroupIndexRepGuid == teilnehmer.GroupIndexRepGuid && searchForSuperiorRelationTextList.Contains(c.RelationToParent));
            // The first extended relationship whose RelationDescription exactly equals one of the
            // labels, with case and spacing as written, supplies the superior's TNID_Relation.
            extendedRelationsList extR = teilnehmer.getExtendedRelationships(teilnehmer.extendedRelationshipMapping);

            // With no matching relationship, FirstOrDefault gives 0, and that 0 is passed to
            // getTeilnehmerByID.
            int superiorNumberInTbl = extR.Data.Where(
                c => searchForSuperiorRelationTextList.Contains(c.RelationDescription)
                ).Select(c => c.TNID_Relation).FirstOrDefault();
            rstn = dbLookUp.getTeilnehmerByID(superiorNumberInTbl, session);
            return rstn;
        }
        /// <summary>
        /// Reads the whole file into memory and encodes it. The text is about four thirds of the
        /// file size; for example, 3 bytes become 4 characters. A missing file makes
        /// File.ReadAllBytes throw.
        /// </summary>
        public static string GetBase64StringFromFile(string filePath)
        {
            Byte[] bytes = File.ReadAllBytes(filePath);
            String file = Convert.ToBase64String(bytes);
            return file;
        }
    }
    #endregion Klasse für Handling von Streams (Bilder etc.)

}
