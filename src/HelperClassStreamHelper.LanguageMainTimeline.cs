/*
 * Gives course timeline main entries language data: a set of Dutch, En, French and Origin items
 * filled from the entry's DisplayedKursName, ExtraKostenTabelle, Kursname and
 * spezielleWebBemerkung. Two overloads take a UnitOfWork, load every entry whose Status is not
 * STATUS_ANZEIGE_LOESCHEN, and commit after each entry they change. The third overload works on
 * one passed entry and only calls Save. Each method builds a full set of four items when an entry
 * has no language data, and otherwise adds whichever of the four languages are missing. All three
 * set the static languageChoise.loadOriginalValues to true while they read and copy entry texts,
 * and reset it to false in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DevExpress.Xpo;


namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        //Wird einmalig benötigt um die Übersetzungszspalten mit Daten zu füllen

        public static void setInitLanguageMainTimeline(UnitOfWork uow)
        {
            // The flag stays true for the whole pass over all entries. The finally block at the
            // end resets it on normal completion and when a query, save or commit throws. There is
            // no catch, so such an exception still reaches the caller.
            languageChoise.loadOriginalValues = true;
            try
            {
            // The query is bound to uow, so every entry loaded here is saved and committed through
            // that same session.
            XPQuery<tblKursTimelineMainEntry> MainEntrys = new XPQuery<tblKursTimelineMainEntry>(uow);
            // ToList runs the query once, before any entry is changed. The loop therefore walks a
            // fixed list, and the commits inside it do not change which entries are visited.
            List<tblKursTimelineMainEntry> Kursanzeigen = MainEntrys.Where(x => x.Status != (tblKursTimelineMainEntry.row_Status.STATUS_ANZEIGE_LOESCHEN)).ToList();

            foreach (tblKursTimelineMainEntry mainEntry in Kursanzeigen)
            {
                // Set when the full four-item set is built for this entry, so the top-up branch
                // below is skipped for it in the same iteration.
                bool execSetInitLangug = false;
                // An entry with no language data gets four new items. Each item is a plain copy of
                // the entry's current four text fields; nothing is translated on this path.
                if (mainEntry.languagesInformation == null ) 
                {
                    execSetInitLangug = true;
                    // lg collects the new items; it is handed to the entry only after all four
                    // have been added.
                    tblKurstimeLineMainEntryLanguages lg = new tblKurstimeLineMainEntryLanguages();
                    tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();

                    it.language = languageChoise.languages.Dutch;
                    it.DisplayedKursName = mainEntry.DisplayedKursName;
                    it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                    it.Kursname = mainEntry.Kursname;
                    it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                    lg.data.Add(it);

                    // The same variable is reused for each language, but each assignment creates a
                    // new item, so the four entries in lg.data are distinct objects.
                    it = new tblKurstimeLineMainEntryLanguageItems();
                    it.language = languageChoise.languages.En;
                    it.DisplayedKursName = mainEntry.DisplayedKursName;
                    it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                    it.Kursname = mainEntry.Kursname;
                    it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                    lg.data.Add(it);

                    it = new tblKurstimeLineMainEntryLanguageItems();
                    it.language = languageChoise.languages.French;
                    it.DisplayedKursName = mainEntry.DisplayedKursName;
                    it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                    it.Kursname = mainEntry.Kursname;
                    it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                    lg.data.Add(it);

                    it = new tblKurstimeLineMainEntryLanguageItems();
                    it.language = languageChoise.languages.Origin;
                    it.DisplayedKursName = mainEntry.DisplayedKursName;
                    it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                    it.Kursname = mainEntry.Kursname;
                    it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                    // At this point lg.data holds exactly four items, in the order Dutch, En,
                    // French, Origin.
                    lg.data.Add(it);

                    // The finished set goes to the entry through setINITLanguage, then Save and
                    // CommitChanges write it. There is one commit per changed entry, so if a later
                    // entry fails, the earlier ones are already committed.
                    mainEntry.setINITLanguage(lg);
                    mainEntry.Save();
                    uow.CommitChanges();

                }

                // Top-up path for entries that already have language data. The gate is the item
                // count, not which languages are present. An entry holding Dutch and En (count 2)
                // gets French and Origin added. An entry with four or more items is left alone
                // even if one language appears twice and another is missing.
                if (mainEntry.getLanguages.data.Count < 4 && execSetInitLangug==false)
                {
                    // lg is the list the new items are added to. The presence checks below read
                    // getLanguages again rather than lg.
                    tblKurstimeLineMainEntryLanguages lg = mainEntry.getLanguages; 

                    // Each language is checked on its own and added only when no item with that
                    // language exists. Existing items and their texts are kept; only the gaps are
                    // filled with copies of the entry fields.
                    if (mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.Dutch).Count() == 0)
                    {
                        tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();

                        it.language = languageChoise.languages.Dutch;
                        it.DisplayedKursName = mainEntry.DisplayedKursName;
                        it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                        it.Kursname = mainEntry.Kursname;
                        it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                        lg.data.Add(it);
                    }

                    if (mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.En).Count() == 0)
                    {
                        tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();

                        it.language = languageChoise.languages.En;
                        it.DisplayedKursName = mainEntry.DisplayedKursName;
                        it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                        it.Kursname = mainEntry.Kursname;
                        it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                        lg.data.Add(it);
                    }

                    if (mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.French).Count() == 0)
                    {
                        tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();
                        it.language = languageChoise.languages.French;
                        it.DisplayedKursName = mainEntry.DisplayedKursName;
                        it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                        it.Kursname = mainEntry.Kursname;
                        it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                        lg.data.Add(it);
                    }

                    // Origin is checked last, like the others, so an entry that lacks only Origin
                    // gets exactly one new item here.
                    if (mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.Origin).Count() == 0)
                    {
                        tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();
                        it.language = languageChoise.languages.Origin;
                        it.DisplayedKursName = mainEntry.DisplayedKursName;
                        it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                        it.Kursname = mainEntry.Kursname;
                        it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                        lg.data.Add(it);
                    }

                    if (mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.Origin).Count() < 1)
                    {
                        tblKurstimeLineMainEntryLanguageItems origin = mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.Origin).FirstOrDefault();
                        origin.DisplayedKursName = mainEntry.DisplayedKursName;
                        origin.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                        origin.Kursname = mainEntry.Kursname;
                        origin.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                        lg.data.Add(origin);
                    }

                    // lg is written back through setINITLanguage and the entry is saved and
                    // committed, as in the full-set branch.
                    mainEntry.setINITLanguage(lg);
                    mainEntry.Save();
                    uow.CommitChanges();

                }
            }

            }
            finally
            {
                // Reached both on normal completion and when an exception leaves the try block.
                languageChoise.loadOriginalValues = false;
            }


        }
                    
        /// <summary>
        /// Runs the same pass as the UnitOfWork overload above. The difference is that the full-set
        /// branch fills Dutch, En and French through TranslateOriginalTexts instead of copying the
        /// texts.
        /// </summary>
        public static void setInitLanguageMainTimelineAutoTranslate(UnitOfWork uow)
        {
            // Set and reset in the same way as in the first overload, around the whole loop.
            languageChoise.loadOriginalValues = true;
            try
            {
            XPQuery<tblKursTimelineMainEntry> MainEntrys = new XPQuery<tblKursTimelineMainEntry>(uow);
            // As above, entries in the STATUS_ANZEIGE_LOESCHEN state are excluded, and the list is
            // materialised before any commit.
            List<tblKursTimelineMainEntry> Kursanzeigen = MainEntrys.Where(x => x.Status != (tblKursTimelineMainEntry.row_Status.STATUS_ANZEIGE_LOESCHEN)).ToList();

            foreach (tblKursTimelineMainEntry mainEntry in Kursanzeigen)
            {
                bool execSetInitLangug = false;
                // Language data that exists but holds no items is also treated as missing. The ||
                // evaluates getLanguages only when languagesInformation is not null. An empty list
                // is therefore rebuilt here with four fresh items, while the first overload would
                // send it to the top-up branch.
                if (mainEntry.languagesInformation == null || mainEntry.getLanguages.data.Count==0)
                {
                    execSetInitLangug = true;
                    tblKurstimeLineMainEntryLanguages lg = new tblKurstimeLineMainEntryLanguages();
                    tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();

                    it.language = languageChoise.languages.Dutch;
                    // Each text field is translated to the target language through the
                    // TranslateOriginalTexts extension, one call per field and language. Building
                    // one full set therefore makes twelve calls: three languages times four
                    // fields.
                    it.DisplayedKursName = mainEntry.DisplayedKursName.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Dutch);
                    it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Dutch);
                    it.Kursname = mainEntry.Kursname.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Dutch);
                    it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.Dutch);
                    lg.data.Add(it);

                    it = new tblKurstimeLineMainEntryLanguageItems();
                    it.language = languageChoise.languages.En;
                    it.DisplayedKursName = mainEntry.DisplayedKursName.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.En);
                    it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.En);
                    it.Kursname = mainEntry.Kursname.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.En);
                    it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.En);
                    lg.data.Add(it);

                    it = new tblKurstimeLineMainEntryLanguageItems();
                    it.language = languageChoise.languages.French;
                    it.DisplayedKursName = mainEntry.DisplayedKursName.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.French);
                    it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.French);
                    it.Kursname = mainEntry.Kursname.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.French);
                    it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung.TranslateOriginalTexts(StringAndMiscExtensions.TranslatDestination.French);
                    lg.data.Add(it);

                    it = new tblKurstimeLineMainEntryLanguageItems();
                    // The Origin item keeps the untranslated entry texts, so the source values are
                    // stored alongside the three translated items.
                    it.language = languageChoise.languages.Origin;
                    it.DisplayedKursName = mainEntry.DisplayedKursName;
                    it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                    it.Kursname = mainEntry.Kursname;
                    it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                    lg.data.Add(it);

                    // The translated set replaces the entry's language data, and the entry is
                    // committed on its own, as in the first overload.
                    mainEntry.setINITLanguage(lg);
                    mainEntry.Save();
                    uow.CommitChanges();

                }




         // In this branch every missing language, including Dutch, En and French, gets the entry's
         // texts copied without translation. It uses the same gate as the first overload: fewer
         // than four items, and no full set built in this iteration.
         if (mainEntry.getLanguages.data.Count < 4 && execSetInitLangug==false)
                {
                    tblKurstimeLineMainEntryLanguages lg = mainEntry.getLanguages; 

                    // Adds a Dutch item only when none exists, leaving any translated Dutch item
                    // in place.
                    if (mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.Dutch).Count() == 0)
                    {
                        tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();

                        it.language = languageChoise.languages.Dutch;
                        it.DisplayedKursName = mainEntry.DisplayedKursName;
                        it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                        it.Kursname = mainEntry.Kursname;
                        it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                        lg.data.Add(it);
                    }

                    if (mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.En).Count() == 0)
                    {
                        tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();

                        it.language = languageChoise.languages.En;
                        it.DisplayedKursName = mainEntry.DisplayedKursName;
                        it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                        it.Kursname = mainEntry.Kursname;
                        it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                        lg.data.Add(it);
                    }

                    if (mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.French).Count() == 0)
                    {
                        tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();
                        it.language = languageChoise.languages.French;
                        it.DisplayedKursName = mainEntry.DisplayedKursName;
                        it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                        it.Kursname = mainEntry.Kursname;
                        it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                        lg.data.Add(it);
                    }

                    // Origin is filled from the untranslated entry fields here, just as in the
                    // full-set branch.
                    if (mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.Origin).Count() == 0)
                    {
                        tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();
                        it.language = languageChoise.languages.Origin;
                        it.DisplayedKursName = mainEntry.DisplayedKursName;
                        it.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                        it.Kursname = mainEntry.Kursname;
                        it.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                        lg.data.Add(it);
                    }

                    if (mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.Origin).Count() < 1)
                    {
                        tblKurstimeLineMainEntryLanguageItems origin = mainEntry.getLanguages.data.Where(x => x.language == languageChoise.languages.Origin).FirstOrDefault();
                        origin.DisplayedKursName = mainEntry.DisplayedKursName;
                        origin.ExtraKostenTabelle = mainEntry.ExtraKostenTabelle;
                        origin.Kursname = mainEntry.Kursname;
                        origin.spezielleWebBemerkung = mainEntry.spezielleWebBemerkung;
                        lg.data.Add(origin);
                    }

                    // The topped-up list is written back and committed per entry, so entries
                    // already processed stay committed if a later one fails.
                    mainEntry.setINITLanguage(lg);
                    mainEntry.Save();
                    uow.CommitChanges();

                }
            }

            }
            finally
            {
                // Reset on both normal completion and exceptions.
                languageChoise.loadOriginalValues = false;
            }


        }







        /// <summary>
        /// Single-entry variant for an entry already in hand. It applies the same build-or-top-up
        /// rules as the first overload, with plain copies and no translation, and does not filter
        /// on Status.
        /// </summary>
        public static void setInitLanguageMainTimeline(tblKursTimelineMainEntry p)
        {
            // The flag is set only for this one entry's work and is reset in the finally block
            // below.
            languageChoise.loadOriginalValues = true;
            try
            {

            // Keeps the top-up branch from running right after the full set was built for p.
            bool execSetInitLangug = false;
            // Null language data gets four copied items in the order Dutch, En, French, Origin.
            if (p.languagesInformation == null)
            {
                execSetInitLangug = true;
                tblKurstimeLineMainEntryLanguages lg = new tblKurstimeLineMainEntryLanguages();
                tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();

                it.language = languageChoise.languages.Dutch;
                it.DisplayedKursName = p.DisplayedKursName;
                it.ExtraKostenTabelle = p.ExtraKostenTabelle;
                it.Kursname = p.Kursname;
                it.spezielleWebBemerkung = p.spezielleWebBemerkung;
                lg.data.Add(it);

                it = new tblKurstimeLineMainEntryLanguageItems();
                it.language = languageChoise.languages.En;
                it.DisplayedKursName = p.DisplayedKursName;
                it.ExtraKostenTabelle = p.ExtraKostenTabelle;
                it.Kursname = p.Kursname;
                it.spezielleWebBemerkung = p.spezielleWebBemerkung;
                lg.data.Add(it);

                it = new tblKurstimeLineMainEntryLanguageItems();
                it.language = languageChoise.languages.French;
                it.DisplayedKursName = p.DisplayedKursName;
                it.ExtraKostenTabelle = p.ExtraKostenTabelle;
                it.Kursname = p.Kursname;
                it.spezielleWebBemerkung = p.spezielleWebBemerkung;
                lg.data.Add(it);

                it = new tblKurstimeLineMainEntryLanguageItems();
                it.language = languageChoise.languages.Origin;
                it.DisplayedKursName = p.DisplayedKursName;
                it.ExtraKostenTabelle = p.ExtraKostenTabelle;
                it.Kursname = p.Kursname;
                it.spezielleWebBemerkung = p.spezielleWebBemerkung;
                lg.data.Add(it);

                p.setINITLanguage(lg);
                // No commit is issued here. Whether this Save alone reaches the database depends
                // on the kind of session p belongs to; inside a UnitOfWork, the caller has to
                // commit.
                p.Save();

            }

            // Top-up with the same count-below-four gate. For example, p with only an Origin item
            // gets Dutch, En and French copies added, leaving four items.
            if (p.getLanguages.data.Count < 4 && execSetInitLangug == false)
            {
                tblKurstimeLineMainEntryLanguages lg = p.getLanguages;

                // Each language is added only when absent, so existing items of p keep their
                // texts.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Dutch).Count() == 0)
                {
                    tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();

                    it.language = languageChoise.languages.Dutch;
                    it.DisplayedKursName = p.DisplayedKursName;
                    it.ExtraKostenTabelle = p.ExtraKostenTabelle;
                    it.Kursname = p.Kursname;
                    it.spezielleWebBemerkung = p.spezielleWebBemerkung;
                    lg.data.Add(it);
                }

                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.En).Count() == 0)
                {
                    tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();

                    it.language = languageChoise.languages.En;
                    it.DisplayedKursName = p.DisplayedKursName;
                    it.ExtraKostenTabelle = p.ExtraKostenTabelle;
                    it.Kursname = p.Kursname;
                    it.spezielleWebBemerkung = p.spezielleWebBemerkung;
                    lg.data.Add(it);
                }

                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.French).Count() == 0)
                {
                    tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();
                    it.language = languageChoise.languages.French;
                    it.DisplayedKursName = p.DisplayedKursName;
                    it.ExtraKostenTabelle = p.ExtraKostenTabelle;
                    it.Kursname = p.Kursname;
                    it.spezielleWebBemerkung = p.spezielleWebBemerkung;
                    lg.data.Add(it);
                }

                // An Origin item is created from p's current fields only when p has none.
                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Origin).Count() == 0)
                {
                    tblKurstimeLineMainEntryLanguageItems it = new tblKurstimeLineMainEntryLanguageItems();
                    it.language = languageChoise.languages.Origin;
                    it.DisplayedKursName = p.DisplayedKursName;
                    it.ExtraKostenTabelle = p.ExtraKostenTabelle;
                    it.Kursname = p.Kursname;
                    it.spezielleWebBemerkung = p.spezielleWebBemerkung;
                    lg.data.Add(it);
                }

                if (p.getLanguages.data.Where(x => x.language == languageChoise.languages.Origin).Count() < 1)
                {
                    tblKurstimeLineMainEntryLanguageItems origin = p.getLanguages.data.Where(x => x.language == languageChoise.languages.Origin).FirstOrDefault();
                    origin.DisplayedKursName = p.DisplayedKursName;
                    origin.ExtraKostenTabelle = p.ExtraKostenTabelle;
                    origin.Kursname = p.Kursname;
                    origin.spezielleWebBemerkung = p.spezielleWebBemerkung;
                    lg.data.Add(origin);
                }

                // The updated list goes back to p and is saved, again without a commit in this
                // method.
                p.setINITLanguage(lg);
                p.Save();

            }

            }
            finally
            {
                // The flag is reset whether the single-entry update finishes or throws.
                languageChoise.loadOriginalValues = false;
            }
        }
        
    }
}
