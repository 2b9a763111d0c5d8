/*
 * Copies XPO persistent objects from a source session into a target session. Records are matched
 * across the two databases mostly by repGuid, for some types by ID, Id, AutoID, OrderID or
 * centralStorageID, and each reference is remapped to the matching object in the target. The Write
 * methods assign every property by hand and usually link parent references only on newly created
 * rows. The WriteNew methods copy each primitive member listed for the class in
 * centralTempDataStore.fieldsList and then resolve references explicitly. A referenced row has to
 * reach the target before the rows that point to it, so parents are written before dependents.
 */
using DevExpress.Xpo;
using K3Daten.Data;
using KursOrganizer;
using KursOrganizer.utilties;
using System;
using System.Linq;

namespace K3Daten
{
    /// <summary>
    /// Holds no state of its own; all state lives in the two sessions passed to each method and in
    /// centralTempDataStore.fieldsList. sesToSaveTo is the target: new objects are constructed in
    /// it, repGuid lookups that resolve references run against it, and Save is called on objects
    /// that belong to it. sesToReadFrom is used only to reload source objects and to find source
    /// rows by ID or repGuid. For a UnitOfWork, Save marks the object and the caller still has to
    /// commit.
    /// </summary>
    public class dbMaps
    {
        /// <summary>
        /// Upserts a tblTeilnehmer by repGuid. newEntry is recomputed from the lookup below before
        /// anything reads it, so the caller's value never decides the path: a null lookup creates a
        /// new participant, a hit is overwritten property by property. Only AnsprechpartnerFirma
        /// and KrankenkassenAdresse are remapped through repGuid. Members that are not listed here,
        /// such as ParentInOrganisation or CompanyGrouping, keep whatever the target row already
        /// holds.
        /// </summary>
        public static void tblTeilnehmerWrite(tblTeilnehmer teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            // A null source returns at once and writes nothing.
            if (teilO == null)
                return;
            // Only the null test of this result is used; the object that gets updated is fetched
            // again by the same repGuid lookup in the else branch below.
            tblTeilnehmer teilNew = dbLookUp.getTeilnehmerByRepID(teilO.repGuid, sesToSaveTo);
            if (teilNew == null)
                newEntry = true;
            else
                newEntry = false;

            tblTeilnehmer tb;
            
            if (newEntry)
                tb = new tblTeilnehmer(sesToSaveTo);
            else
                tb = dbLookUp.getTeilnehmerByRepID(teilO.repGuid, sesToSaveTo);

            // Values are copied as they are, including repGuid, so the next call for the same
            // source finds this row again and updates it instead of adding another one.
            tb.Anrede = teilO.Anrede;
            tb.Assistent = teilO.Assistent;
            tb.Birthday = teilO.Birthday;
            tb.BriefAnrede = teilO.BriefAnrede;
            tb.CourseLeader = teilO.CourseLeader;
            tb.createDate = teilO.createDate;
            tb.Creator = teilO.Creator;
            tb.Gender = teilO.Gender;
            tb.GroupIndex = teilO.GroupIndex;
            tb.Interested = teilO.Interested;
            tb.internerMitarbeiter = teilO.internerMitarbeiter;
            tb.Multiplikator = teilO.Multiplikator;
            tb.MultiplikatorBeschreibung = teilO.MultiplikatorBeschreibung;
            tb.Nachname = teilO.Nachname;
            tb.NotizSonstiges = teilO.NotizSonstiges;
            tb.OrganisationName = teilO.OrganisationName;
            tb.Participant = teilO.Participant;
            tb.Passbild = teilO.Passbild;
            tb.Payer = teilO.Payer;
            tb.Reference = teilO.Reference;
            tb.RelationToParent = teilO.RelationToParent;
            tb.repGuid = teilO.repGuid;
            tb.Vorname = teilO.Vorname;
            tb.ZusatzID = teilO.ZusatzID;
            tb.isVeranstalter = teilO.isVeranstalter;
            tb.NewsletterEintraege = teilO.NewsletterEintraege;
            tb.Qualifikationen = teilO.Qualifikationen;
            tb.imWebAktiv = teilO.imWebAktiv;

            // Remapped only when the source has a contact company. A null on the source leaves the
            // target's existing link in place instead of clearing it, and whatever the repGuid
            // lookup returns for an unknown participant is stored as the link.
            if (teilO.AnsprechpartnerFirma != null)
            {
                var all = dbLookUp.getTeilnehmerByRepID(teilO.AnsprechpartnerFirma.repGuid, sesToSaveTo);
                tb.AnsprechpartnerFirma = all;
            }

            tb.FirmenzusatzText = teilO.FirmenzusatzText;

            tb.isKrankenkasse = teilO.isKrankenkasse;

            // Same rule as the contact company: no source value, no change to the target link.
            if (teilO.KrankenkassenAdresse != null)
            {
                var all = dbLookUp.getTeilnehmerByRepID(teilO.KrankenkassenAdresse.repGuid, sesToSaveTo);
                tb.KrankenkassenAdresse = all;
            }

            tb.Versichertennummer = teilO.Versichertennummer;
            tb.VersicherungGueltigBis = teilO.VersicherungGueltigBis;
            tb.QualifikationenZusatz = teilO.QualifikationenZusatz;
            tb.UserName = teilO.UserName;
            tb.Pwd = teilO.Pwd;
            tb.isVisibleOnWebSelection = teilO.isVisibleOnWebSelection;
            tb.extendedRelationshipMapping = teilO.extendedRelationshipMapping;
            tb.languagesInformation = teilO.languagesInformation;
            tb.AuthMethod = teilO.AuthMethod;
            tb.birthName = teilO.birthName;
            tb.SNUsername = teilO.SNUsername;
            tb.tempguidpwd = teilO.tempguidpwd;
            tb.webSiteConnectionForDifferentOrganisations = teilO.webSiteConnectionForDifferentOrganisations;
            tb.Titels = teilO.Titels;
            tb.SelectedNaceValues = teilO.SelectedNaceValues;
            tb.languagesInformation = teilO.languagesInformation;
            tb.CourseUnitCounters = teilO.CourseUnitCounters;
            tb.CustomerLanguage = teilO.CustomerLanguage;
            tb.NotizExtension = teilO.NotizExtension;

            // Nothing is written for the target before this call; with a UnitOfWork target the row
            // still needs a commit to reach the database.
            tb.Save();            
        }

        /// <summary>
        /// Upserts a tblAdresse by repGuid. Unlike tblTeilnehmerWrite, newEntry can only be raised
        /// to true here. A caller that passes true therefore gets a new row even when a copy with
        /// the same repGuid already exists. The owner link RefToTblTeilnehmerAd is set only on rows
        /// created in this call, so an update keeps whichever owner the target row already has.
        /// </summary>
        public static void tblAdresseWrite(tblAdresse teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblAdresse teilNew = dbLookUp.getAdresseByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblAdresse tb;

            if (newEntry)
                tb = new tblAdresse(sesToSaveTo);
            else
                tb = dbLookUp.getAdresseByRepID(teilO.repGuid, sesToSaveTo);

            // The owner is looked up on every call, even for updates that never use it.
            // RefToTblTeilnehmerAd on the source has to be non-null, because its repGuid is read
            // directly and a null would throw before any value is copied.
            tblTeilnehmer tbi = dbLookUp.getTeilnehmerByRepID(teilO.RefToTblTeilnehmerAd.repGuid, sesToSaveTo);

            tb.Adressart = teilO.Adressart;
            tb.Hausnummer = teilO.Hausnummer;
            tb.Landeskennzeichen = teilO.Landeskennzeichen;
            tb.Ort = teilO.Ort;
            tb.PLZ = teilO.PLZ;
            tb.repGuid = teilO.repGuid;
            tb.Strasse = teilO.Strasse;
            tb.ZusatzInfo = teilO.ZusatzInfo;

            // An existing address is never moved to another owner by this method; only a newly
            // created row receives the looked-up participant.
            if (newEntry)
                tb.RefToTblTeilnehmerAd = tbi;
            tb.Save();
        }

        /// <summary>
        /// Same upsert pattern as tblAdresseWrite for a tblContactDetails row. It copies
        /// itemContent, methodName and repGuid, and links the owning participant, found by the
        /// source owner's repGuid, only when the row is new. RefTotblTeilnehmerCD has to be set on
        /// the source, and a caller passing true always gets a new row.
        /// </summary>
        public static void tblContactWrite(tblContactDetails teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblContactDetails teilNew = dbLookUp.getContactDetailByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblContactDetails tb;

            if (newEntry)
                tb = new tblContactDetails(sesToSaveTo);
            else
                tb = dbLookUp.getContactDetailByRepID(teilO.repGuid, sesToSaveTo);

            // Resolved before the assignments. A participant that has not been written to the
            // target yet yields whatever the lookup returns for an unknown repGuid, and that
            // result becomes the owner of a new row.
            tblTeilnehmer tbi = dbLookUp.getTeilnehmerByRepID(teilO.RefTotblTeilnehmerCD.repGuid, sesToSaveTo);

            tb.itemContent = teilO.itemContent;
            tb.methodName = teilO.methodName;
            tb.repGuid = teilO.repGuid;

            if (newEntry)
                tb.RefTotblTeilnehmerCD = tbi;
            tb.Save();
        }

        /// <summary>
        /// Same upsert pattern for a tblKonto row. Bank, Blz, Konto, KontoInhaber, Ort and repGuid
        /// are copied on every call, while the owning participant is linked only on a new row.
        /// RefTotblTeilnehmerKTO has to be set on the source, since its repGuid is read directly.
        /// </summary>
        public static void tblKontoWrite(tblKonto teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblKonto teilNew = dbLookUp.getKontoByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblKonto tb;

            if (newEntry)
                tb = new tblKonto(sesToSaveTo);
            else
                tb = dbLookUp.getKontoByRepID(teilO.repGuid, sesToSaveTo);

            tblTeilnehmer tbi = dbLookUp.getTeilnehmerByRepID(teilO.RefTotblTeilnehmerKTO.repGuid, sesToSaveTo);

            tb.Bank = teilO.Bank;
            tb.Blz = teilO.Blz;
            tb.Konto = teilO.Konto;
            tb.KontoInhaber = teilO.KontoInhaber;
            tb.Ort = teilO.Ort;
            tb.repGuid = teilO.repGuid;

            if (newEntry)
                tb.RefTotblTeilnehmerKTO = tbi;
            tb.Save();
        }

        /// <summary>
        /// Creates a duplicate of a tblKursPool row in sesToSaveTo and returns it after Save. There
        /// is no lookup, so each call adds one more row. Reference members such as
        /// VeranstalterAdresse, CourseCategory, CourseGroupingDetail and tblKursPoolSelected are
        /// assigned the source's objects directly instead of being remapped by repGuid. Returns
        /// null only for a null input.
        /// </summary>
        public static tblKursPool tblKursPoolCopy(tblKursPool teilO, Session sesToSaveTo, Session sesToReadFrom)
        {
            if (teilO == null)
                return null;

            tblKursPool tb;

           
                // Always a new object; unlike the Write methods, this method has no branch that
                // updates an existing row.
                tb = new tblKursPool(sesToSaveTo);

            tb.AbweichendeHonorareJeLocation = teilO.AbweichendeHonorareJeLocation;
            tb.AbweichendeMaxTeilnehmer = teilO.AbweichendeMaxTeilnehmer;
            tb.additionalPriceInformation = teilO.additionalPriceInformation;
            tb.addParticipantsForStatistics = teilO.addParticipantsForStatistics;
            tb.Aktiv = teilO.Aktiv;
            tb.AnmeldungErfoderlich = teilO.AnmeldungErfoderlich;
            tb.AnzahlEinheiten = teilO.AnzahlEinheiten;
            tb.AssistentenHonorarJeStunde = teilO.AssistentenHonorarJeStunde;
            tb.BasispreisBrutto = teilO.BasispreisBrutto;
            tb.BasispreisEinheit = teilO.BasispreisEinheit;
            tb.BeachteWochentag = teilO.BeachteWochentag;
            tb.Bemerkung = teilO.Bemerkung;
            tb.BemerkungLang = teilO.BemerkungLang;
            tb.BenoetigteZertifikatsTage = teilO.BenoetigteZertifikatsTage;
            tb.courseBookingOptionsGeneral = teilO.courseBookingOptionsGeneral;
            tb.CourseCategory = teilO.CourseCategory;
            tb.createDetailedData = teilO.createDetailedData;
            tb.creditPoints = teilO.creditPoints;
            tb.DauerDerEinheit = teilO.DauerDerEinheit;
            tb.DifferentCourseUnits = teilO.DifferentCourseUnits;
            tb.EinmalBetragNetto = teilO.EinmalBetragNetto;
            tb.EinmalBetragText = teilO.EinmalBetragText;
            tb.erlaubePsychologischePreise = teilO.erlaubePsychologischePreise;
            tb.ErloeskontoEinmalbetrag = teilO.ErloeskontoEinmalbetrag;
            tb.ErloeskontoGrundumsatz = teilO.ErloeskontoGrundumsatz;
            tb.ExtraKostenTabelle = teilO.ExtraKostenTabelle;
            tb.GesamtPreis = teilO.GesamtPreis;
            tb.GesamtPreisBrutto = teilO.GesamtPreisBrutto;
            tb.hasExtendetTemplateBase = teilO.hasExtendetTemplateBase;
            tb.hasLocationBasedParticipants = teilO.hasLocationBasedParticipants;
            tb.hasMultiTicketCapabilities = teilO.hasMultiTicketCapabilities;
            tb.hasParentChildInternetRegistration = teilO.hasParentChildInternetRegistration;
            tb.inZeitpaketenEnthalten = teilO.inZeitpaketenEnthalten;
            tb.isGroupable = teilO.isGroupable;
            tb.isShadowItem = teilO.isShadowItem;
            tb.isSpontanNutzbar = teilO.isSpontanNutzbar;
            tb.isVerlaengerbar = teilO.isVerlaengerbar;
            tb.Keywords = teilO.Keywords;
            tb.KostenstelleEinmalbetrag = teilO.KostenstelleEinmalbetrag;
            tb.KostenstelleGrundumsatz = teilO.KostenstelleGrundumsatz;
            tb.KursBezeichung = teilO.KursBezeichung;
            tb.KursFarbe = teilO.KursFarbe;
            tb.Kursgruppe = teilO.Kursgruppe;
            tb.KursIcon = teilO.KursIcon;
            tb.KursShort = teilO.KursShort;
            tb.MetaDescription = teilO.MetaDescription;
            tb.MonitorTeilnahmeAnzahl = teilO.MonitorTeilnahmeAnzahl;
            tb.MultiTicketPostTicketTime = teilO.MultiTicketPostTicketTime;
            tb.MultiTicketPreEntryTime = teilO.MultiTicketPreEntryTime;
            tb.MultiTicketProductID = teilO.MultiTicketProductID;
            tb.nutzeZusatzbeitrag = teilO.nutzeZusatzbeitrag;
            tb.OnCourseFilled = teilO.OnCourseFilled;
            tb.PartialBooking = teilO.PartialBooking;
            tb.paymentMethods = teilO.paymentMethods;
            tb.PraeventionNachGKV = teilO.PraeventionNachGKV;
            tb.PreisBasiertAufEinzelstunden = teilO.PreisBasiertAufEinzelstunden;
            tb.Rabatt = teilO.Rabatt;
            tb.ReduzierterBetragEinzelstunden = teilO.ReduzierterBetragEinzelstunden;
            tb.ReduzierterBetragNetto = teilO.ReduzierterBetragNetto;
            tb.ReduzierterSonderBetrag = teilO.ReduzierterSonderBetrag;
            // The fresh repGuid keeps the copy distinct from the original. Every method here
            // matches tblKursPool rows by repGuid, so a shared value would let getKursPoolByRepID
            // return either of the two.
            tb.repGuid = Guid.NewGuid().ToString();
            tb.ReportTextBaustein = teilO.ReportTextBaustein;
            tb.roulierendeUnterrichtseinheiten = teilO.roulierendeUnterrichtseinheiten;
            tb.shadowDescription = teilO.shadowDescription;
            // Cleared rather than copied, so the duplicate never points at the source's shadow
            // parent even if the source is a shadow item.
            tb.ShadowParent = null;
            tb.sortierung = teilO.sortierung;
            tb.SpaltenUeberschriftenTestate = teilO.SpaltenUeberschriftenTestate;
            tb.StundenEinzelbeschreibungen = teilO.StundenEinzelbeschreibungen;
            tb.StundenZuordnungFachgebiete = teilO.StundenZuordnungFachgebiete;
            tb.TeamleaderHonorarJeStunde = teilO.TeamleaderHonorarJeStunde;
            tb.TeamleiterHonorarJeStundeReduziert = teilO.TeamleiterHonorarJeStundeReduziert;
            tb.TeilnehmerLimit = teilO.TeilnehmerLimit;
            tb.TeilnehmerMin = teilO.TeilnehmerMin;
            tb.TeilnehmerUnlimited = teilO.TeilnehmerUnlimited;
            tb.TextBaustein1 = teilO.TextBaustein1;
            tb.TextBaustein2 = teilO.TextBaustein2;
            tb.UmsatzsteuerWert = teilO.UmsatzsteuerWert;
            tb.UmsatzsteuerWertSonderbeitrag = teilO.UmsatzsteuerWertSonderbeitrag;
            tb.validFromDate = teilO.validFromDate;
            tb.validToDate = teilO.validToDate;
            tb.VeranstalterAdresse = teilO.VeranstalterAdresse;
            tb.Zielgruppen = teilO.Zielgruppen;
            tb.Zulassungsvoraussetzung = teilO.Zulassungsvoraussetzung;
            tb.CourseGroupingDetail = teilO.CourseGroupingDetail;
            tb.CourseCategory = teilO.CourseCategory;
            tb.videoDescription = teilO.videoDescription;
            tb.videoHeadline = teilO.videoHeadline;
            tb.videoLink = teilO.videoLink;
            tb.PromoteThatKindOfCourse = teilO.PromoteThatKindOfCourse;
            tb.lastBookingDateCalculationHelper = teilO.lastBookingDateCalculationHelper;
            tb.KursIconForHeader = teilO.KursIconForHeader;
            tb.nutzePauschalierteMWST = teilO.nutzePauschalierteMWST;

            tb.bamfIntegrationKursabschnitt = teilO.bamfIntegrationKursabschnitt;
            tb.bamfIntegrationKursart = teilO.bamfIntegrationKursart;
            tb.languageItems = teilO.languageItems;
            tb.bookingFormType = teilO.bookingFormType;
            tb.LessonDurationForOneUnit = teilO.LessonDurationForOneUnit;
            tb.isUsedForFinalAccount = teilO.isUsedForFinalAccount;
            tb.hasTeammodus = teilO.hasTeammodus;
            tb.teamMaxParticipants = teilO.teamMaxParticipants;
            tb.teamMinParticipants = teilO.teamMinParticipants;
            tb.preVisitedCourses = teilO.preVisitedCourses;
            tb.semigatorDescription = teilO.semigatorDescription;
            tb.CoursePredecessors = teilO.CoursePredecessors;
            tb.underTitel = teilO.underTitel;
            tb.useEducationsHelpVoucher = teilO.useEducationsHelpVoucher;
            tb.multiSelectableItemsPrimary = teilO.multiSelectableItemsPrimary;
            tb.multiSelectableItemsSecondary = teilO.multiSelectableItemsSecondary;
            tb.multiSelectableItemsTertiary = teilO.multiSelectableItemsTertiary;
            tb.multiSelectableItemsQuaternary = teilO.multiSelectableItemsQuaternary;
            tb.tblKursPoolSelected = teilO.tblKursPoolSelected;
            tb.alternativePriceInformation = teilO.alternativePriceInformation;
            tb.useAlternativePriceInformation = teilO.useAlternativePriceInformation;
            tb.Alternativelink = teilO.Alternativelink;
            tb.EWVAlternateProductID = teilO.EWVAlternateProductID;
            // Saved before returning, so the caller receives an object that its session already
            // knows as saved or, for a UnitOfWork, as pending.
            tb.Save();

            return tb;
        }

        /// <summary>
        /// Upserts a tblKursPool row by repGuid with a hand-written property list. It keeps the
        /// source repGuid, so repeated calls update the same target row. It does not touch
        /// ShadowParent or the members that only tblKursPoolCopy copies, among them paymentMethods,
        /// the multi-ticket settings, tblKursPoolSelected and the alternative price fields. A
        /// caller passing true creates a new row even when a match exists.
        /// </summary>
        public static void tblKursPoolWrite(tblKursPool teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            // Only its null test matters; the object that gets updated is fetched again by the
            // same lookup in the else branch.
            tblKursPool teilNew = dbLookUp.getKursPoolByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblKursPool tb;

            if (newEntry)
                tb = new tblKursPool(sesToSaveTo);
            else
                tb = dbLookUp.getKursPoolByRepID(teilO.repGuid, sesToSaveTo);
          
            // Reference-like members further down, such as VeranstalterAdresse and CourseCategory,
            // are taken from the source object as they are, not looked up by repGuid.
            tb.Aktiv = teilO.Aktiv;
            tb.AnmeldungErfoderlich = teilO.AnmeldungErfoderlich;
            tb.AnzahlEinheiten = teilO.AnzahlEinheiten;
            tb.AssistentenHonorarJeStunde = teilO.AssistentenHonorarJeStunde;
            tb.BasispreisBrutto = teilO.BasispreisBrutto;
            tb.BasispreisEinheit = teilO.BasispreisEinheit;
            tb.BeachteWochentag = teilO.BeachteWochentag;
            tb.Bemerkung = teilO.Bemerkung;
            tb.BemerkungLang = teilO.BemerkungLang;
            tb.BenoetigteZertifikatsTage = teilO.BenoetigteZertifikatsTage;
            tb.createDetailedData = teilO.createDetailedData;
            tb.DauerDerEinheit = teilO.DauerDerEinheit;
            tb.EinmalBetragNetto = teilO.EinmalBetragNetto;
            tb.EinmalBetragText = teilO.EinmalBetragText;
            tb.ExtraKostenTabelle = teilO.ExtraKostenTabelle;
            tb.GesamtPreis = teilO.GesamtPreis;
            tb.GesamtPreisBrutto = teilO.GesamtPreisBrutto;
            tb.inZeitpaketenEnthalten = teilO.inZeitpaketenEnthalten;
            tb.KursBezeichung = teilO.KursBezeichung;
            tb.KursFarbe = teilO.KursFarbe;
            tb.KursIcon = teilO.KursIcon;
            tb.KursShort = teilO.KursShort;
            tb.MonitorTeilnahmeAnzahl = teilO.MonitorTeilnahmeAnzahl;
            tb.nutzeZusatzbeitrag = teilO.nutzeZusatzbeitrag;
            tb.OnCourseFilled = teilO.OnCourseFilled;
            tb.PartialBooking = teilO.PartialBooking;
            tb.PreisBasiertAufEinzelstunden = teilO.PreisBasiertAufEinzelstunden;
            tb.Rabatt = teilO.Rabatt;
            tb.ReduzierterBetragEinzelstunden = teilO.ReduzierterBetragEinzelstunden;
            tb.ReduzierterBetragNetto = teilO.ReduzierterBetragNetto;
            tb.ReduzierterSonderBetrag = teilO.ReduzierterSonderBetrag;
            tb.repGuid = teilO.repGuid;
            tb.StundenEinzelbeschreibungen = teilO.StundenEinzelbeschreibungen;
            tb.TeamleaderHonorarJeStunde = teilO.TeamleaderHonorarJeStunde;
            tb.TeilnehmerLimit = teilO.TeilnehmerLimit;
            tb.TeilnehmerMin = teilO.TeilnehmerMin;
            tb.TeilnehmerUnlimited = teilO.TeilnehmerUnlimited;
            tb.UmsatzsteuerWert = teilO.UmsatzsteuerWert;
            tb.UmsatzsteuerWertSonderbeitrag = teilO.UmsatzsteuerWertSonderbeitrag;
            tb.Zielgruppen = teilO.Zielgruppen;
            tb.erlaubePsychologischePreise = teilO.erlaubePsychologischePreise;
            tb.ErloeskontoEinmalbetrag = teilO.ErloeskontoEinmalbetrag;
            tb.ErloeskontoGrundumsatz = teilO.ErloeskontoGrundumsatz;
            tb.KostenstelleEinmalbetrag = teilO.KostenstelleEinmalbetrag;
            tb.KostenstelleGrundumsatz = teilO.KostenstelleGrundumsatz;
            tb.Kursgruppe = teilO.Kursgruppe;
            tb.ReportTextBaustein = teilO.ReportTextBaustein;
            tb.sortierung = teilO.sortierung;
            tb.VeranstalterAdresse = teilO.VeranstalterAdresse;
            tb.Keywords = teilO.Keywords;
            tb.MetaDescription = teilO.MetaDescription;
            tb.sortierung = teilO.sortierung;
            tb.SpaltenUeberschriftenTestate = teilO.SpaltenUeberschriftenTestate;
            tb.StundenEinzelbeschreibungen = teilO.StundenEinzelbeschreibungen;
            tb.StundenZuordnungFachgebiete = teilO.StundenZuordnungFachgebiete;
            tb.TeamleaderHonorarJeStunde = teilO.TeamleaderHonorarJeStunde;
            tb.TeamleiterHonorarJeStundeReduziert = teilO.TeamleiterHonorarJeStundeReduziert;
            tb.TeilnehmerLimit = teilO.TeilnehmerLimit;
            tb.TeilnehmerMin = teilO.TeilnehmerMin;
            tb.TeilnehmerUnlimited = teilO.TeilnehmerUnlimited;
            tb.TextBaustein1 = teilO.TextBaustein1;
            tb.TextBaustein2 = teilO.TextBaustein2;
            tb.UmsatzsteuerWert = teilO.UmsatzsteuerWert;
            tb.UmsatzsteuerWertSonderbeitrag = teilO.UmsatzsteuerWertSonderbeitrag;
            tb.validFromDate = teilO.validFromDate;
            tb.validToDate = teilO.validToDate;
            tb.VeranstalterAdresse = teilO.VeranstalterAdresse;
            tb.Zielgruppen = teilO.Zielgruppen;
            tb.Zulassungsvoraussetzung = teilO.Zulassungsvoraussetzung;
            tb.CourseGroupingDetail = teilO.CourseGroupingDetail;
            tb.CourseCategory = teilO.CourseCategory;
            tb.videoDescription = teilO.videoDescription;
            tb.videoHeadline = teilO.videoHeadline;
            tb.videoLink = teilO.videoLink;
            tb.PromoteThatKindOfCourse = teilO.PromoteThatKindOfCourse;
            tb.lastBookingDateCalculationHelper = teilO.lastBookingDateCalculationHelper;
            tb.KursIconForHeader = teilO.KursIconForHeader;
            tb.nutzePauschalierteMWST = teilO.nutzePauschalierteMWST;

            tb.bamfIntegrationKursabschnitt = teilO.bamfIntegrationKursabschnitt;
            tb.bamfIntegrationKursart = teilO.bamfIntegrationKursart;
            tb.languageItems = teilO.languageItems;
            tb.bookingFormType = teilO.bookingFormType;
            tb.LessonDurationForOneUnit = teilO.LessonDurationForOneUnit;
            tb.isUsedForFinalAccount = teilO.isUsedForFinalAccount;
            tb.hasTeammodus = teilO.hasTeammodus;
            tb.teamMaxParticipants = teilO.teamMaxParticipants;
            tb.teamMinParticipants = teilO.teamMinParticipants;
            tb.preVisitedCourses = teilO.preVisitedCourses;
            tb.semigatorDescription = teilO.semigatorDescription;
            tb.CoursePredecessors = teilO.CoursePredecessors;
            tb.underTitel = teilO.underTitel;
            tb.useEducationsHelpVoucher = teilO.useEducationsHelpVoucher;
            tb.multiSelectableItemsPrimary = teilO.multiSelectableItemsPrimary;
            tb.multiSelectableItemsSecondary = teilO.multiSelectableItemsSecondary;
            tb.multiSelectableItemsTertiary = teilO.multiSelectableItemsTertiary;
            tb.multiSelectableItemsQuaternary = teilO.multiSelectableItemsQuaternary;
            tb.Save();
        }

        /// <summary>
        /// Upserts a tblMitgliedschaft row by repGuid, copying its price, tax, discount,
        /// prolongation and booking settings one by one. VeranstalterAdresse is assigned from the
        /// source object directly, with no repGuid lookup. As in the other Write methods, a caller
        /// passing true gets a new row even when one with this repGuid exists.
        /// </summary>
        public static void tblMitgliedschaftWrite(tblMitgliedschaft teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblMitgliedschaft teilNew = dbLookUp.getMitgliedschaftByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblMitgliedschaft tb;

            if (newEntry)
                tb = new tblMitgliedschaft(sesToSaveTo);
            else
                tb = dbLookUp.getMitgliedschaftByRepID(teilO.repGuid, sesToSaveTo);

            tb.AsDefinedByCourse = teilO.AsDefinedByCourse;
            tb.AutomaticProlongue = teilO.AutomaticProlongue;
            tb.BasePrice = teilO.BasePrice;
            tb.BasePriceReduziert = teilO.BasePriceReduziert;
            tb.BenoetigteZertifikatsTage = teilO.BenoetigteZertifikatsTage;
            tb.Betrag3rdPartyNetto = teilO.Betrag3rdPartyNetto;
            tb.CountSingleEvents = teilO.CountSingleEvents;
            tb.daysUntilExpires = teilO.daysUntilExpires;
            tb.Description = teilO.Description;
            tb.Details = teilO.Details;
            tb.EinmalBetragNetto = teilO.EinmalBetragNetto;
            tb.EinmalBetragText = teilO.EinmalBetragText;
            tb.MonitorTeilnahmeAnzahl = teilO.MonitorTeilnahmeAnzahl;
            tb.nutze3rdParty = teilO.nutze3rdParty;
            tb.nutzeSonderBeitrag = teilO.nutzeSonderBeitrag;
            tb.PaymentDuration = teilO.PaymentDuration;
            tb.PaymentForDuration = teilO.PaymentForDuration;
            tb.PaymentForSingleEvents = teilO.PaymentForSingleEvents;
            tb.Rabattierbar = teilO.Rabattierbar;
            tb.RabattInProzent = teilO.RabattInProzent;
            tb.RabattInWaehrung = teilO.RabattInWaehrung;
            tb.RabattkarteFreieBetragsEingabe = teilO.RabattkarteFreieBetragsEingabe;
            tb.RabattkarteProzent = teilO.RabattkarteProzent;
            tb.repGuid = teilO.repGuid;
            tb.UmsatzsteuerWert = teilO.UmsatzsteuerWert;
            tb.UmsatzsteuerWert3rdParty = teilO.UmsatzsteuerWert3rdParty;
            tb.UmsatzsteuerWertReduzierterHauptBetrag = teilO.UmsatzsteuerWertReduzierterHauptBetrag;
            tb.UmsatzsteuerWertSonderbeitrag = teilO.UmsatzsteuerWertSonderbeitrag;
            tb.Zielgruppen = teilO.Zielgruppen;
            tb.zulaessigeZahlungen = teilO.zulaessigeZahlungen;
            tb.aktiv = teilO.aktiv;
            tb.ErloeskontoEinmalbetrag = teilO.ErloeskontoEinmalbetrag;
            tb.ErloeskontoGrundumsatz = teilO.ErloeskontoGrundumsatz;
            tb.isMehrfachBuchbar = teilO.isMehrfachBuchbar;
            tb.isReduzierterPreisBeiMehrfachBuchung = teilO.isReduzierterPreisBeiMehrfachBuchung;
            tb.KostenstelleEinmalbetrag = teilO.KostenstelleEinmalbetrag;
            tb.KostenstelleGrundumsatz = teilO.KostenstelleGrundumsatz;
            tb.preisDetails = teilO.preisDetails;
            tb.StrikteEinmalNutzung = teilO.StrikteEinmalNutzung;
            tb.TarifGruppe = teilO.TarifGruppe;
            tb.usePreisDetails = teilO.usePreisDetails;
            tb.VeranstalterAdresse = teilO.VeranstalterAdresse;
            tb.Save();
        }

        /// <summary>
        /// Insert-only link between a tblKursPool row and a tblMitgliedschaft row. If a link with
        /// this repGuid already exists in the target, the method returns at once and leaves it
        /// unchanged. Both ends are resolved by repGuid, so the pool row and the tblMitgliedschaft
        /// row have to be written first. RefToKursPool and RefIDToTarif have to be non-null on the
        /// source.
        /// </summary>
        public static void tblNMKurseTarifeWrite(tblNMKurseTarife teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblNMKurseTarife teilNew = dbLookUp.getNMKurseTarifeByRepID(teilO.repGuid, sesToSaveTo);

            // Any existing match ends the call here, so an existing link is never updated; from
            // this point on newEntry is always true.
            if (teilNew == null)
                newEntry = true;
            else
                return;
            tblNMKurseTarife tb;

            if (newEntry)
                tb = new tblNMKurseTarife(sesToSaveTo);
            else
                tb = dbLookUp.getNMKurseTarifeByRepID(teilO.repGuid, sesToSaveTo);

            // Both references are read through their repGuid without a null check; a source link
            // missing either end throws before the new row is saved.
            tblKursPool teilT = dbLookUp.getKursPoolByRepID(teilO.RefToKursPool.repGuid, sesToSaveTo);
            tblMitgliedschaft teilP = dbLookUp.getMitgliedschaftByRepID(teilO.RefIDToTarif.repGuid, sesToSaveTo);

            tb.RefIDToTarif = teilP;
            tb.RefToKursPool = teilT;
            tb.repGuid = teilO.repGuid;
            tb.Save();
        }

        /// <summary>
        /// Upserts a tblKursstandorte row by repGuid with its address, phone, fax, rent, schedule
        /// texts and image. It has no references to remap, so it can run before KursOrtDetailsWrite
        /// and tblKursTimelineWrite, which look locations up by repGuid. A caller passing true gets
        /// a new row even when a match exists.
        /// </summary>
        public static void KursOrtWrite(tblKursstandorte teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblKursstandorte teilNew = dbLookUp.gettblKursStandorteByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblKursstandorte tb;

            if (newEntry)
                tb = new tblKursstandorte(sesToSaveTo);
            else
                tb = dbLookUp.gettblKursStandorteByRepID(teilO.repGuid, sesToSaveTo);

            tb.Aktiv = teilO.Aktiv;
            tb.FaxZentrale = teilO.FaxZentrale;
            tb.ImWebAktiv = teilO.ImWebAktiv;
            tb.Infos = teilO.Infos;
            tb.Kurszeiten1 = teilO.Kurszeiten1;
            tb.Kurszeiten2 = teilO.Kurszeiten2;
            tb.Landeskennzeichen = teilO.Landeskennzeichen;
            tb.Miete = teilO.Miete;
            tb.NotizMemo = teilO.NotizMemo;
            tb.PLZ = teilO.PLZ;
            tb.repGuid = teilO.repGuid;
            tb.Standort = teilO.Standort;
            tb.Standortkuerzel = teilO.Standortkuerzel;
            tb.Standortname = teilO.Standortname;
            tb.STHausnummer = teilO.STHausnummer;
            tb.Strasse = teilO.Strasse;
            tb.TelefonZentrale = teilO.TelefonZentrale;
            tb.ZusatzInfo = teilO.ZusatzInfo;
            tb.allgemeinesBild = teilO.allgemeinesBild;
            tb.Zusatzbeschreibung = teilO.Zusatzbeschreibung;

            tb.Save();
        }

        /// <summary>
        /// Upserts a tblKursortDetails row by repGuid. The owning location is resolved through the
        /// source's refTotblKurstandorte, which therefore has to be non-null, and KursOrtWrite has
        /// to have written that location before. Values such as Raum, Mietpreis, Nutzungszeiten and
        /// TeilnehmerLimit are copied on every call.
        /// </summary>
        public static void KursOrtDetailsWrite(tblKursortDetails teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblKursortDetails teilNew = dbLookUp.gettblKursOrtDetailsByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblKursortDetails tb;

            if (newEntry)
                tb = new tblKursortDetails(sesToSaveTo);
            else
                tb = dbLookUp.gettblKursOrtDetailsByRepID(teilO.repGuid, sesToSaveTo);

            // Looked up on every call, although only a new row uses the result.
            tblKursstandorte teilK = dbLookUp.gettblKursStandorteByRepID(teilO.refTotblKurstandorte.repGuid, sesToSaveTo);

            tb.Aktiv = teilO.Aktiv;
            tb.Merkmal3 = teilO.Merkmal3;
            tb.Merkmale = teilO.Merkmale;
            tb.Mietpreis = teilO.Mietpreis;
            tb.Nutzungszeiten = teilO.Nutzungszeiten;
            tb.Raum = teilO.Raum;
            tb.RaumFarbe = teilO.RaumFarbe;
            tb.RaumIcon = teilO.RaumIcon;

            // Both location members receive the same object and only on a new row; an existing row
            // keeps whatever location it already has in both.
            if (newEntry)
                tb.refTotblKurstandorte = teilK;
            if (newEntry)
                tb.tblKursstandorte = teilK;
            tb.repGuid = teilO.repGuid;
            tb.TeilnehmerLimit = teilO.TeilnehmerLimit;

            tb.Save();
        }

        /// <summary>
        /// Upserts a tblKursTimeline row by repGuid. Location, room and pool are resolved from the
        /// source's KursOrtID, KursRaumID and KursIDReftblKursPool by repGuid. All three are read
        /// directly, so a source row missing any of them throws before anything is written. The
        /// three links are applied only to new rows, while times, status, cancellation data and
        /// scheduler memo are copied every time.
        /// </summary>
        public static void tblKursTimelineWrite(tblKursTimeline teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblKursTimeline teilNew = dbLookUp.getTimeLineByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblKursTimeline tb;

            if (newEntry)
                tb = new tblKursTimeline(sesToSaveTo);
            else
                tb = dbLookUp.getTimeLineByRepID(teilO.repGuid, sesToSaveTo);
            // Resolving all three references up front means that location, room and pool have to
            // be written first: KursOrtWrite, KursOrtDetailsWrite and tblKursPoolWrite or
            // tblKursPoolWriteNew.
            tblKursstandorte teilK = dbLookUp.gettblKursStandorteByRepID(teilO.KursOrtID.repGuid, sesToSaveTo);
            tblKursortDetails teilK2 = dbLookUp.gettblKursOrtDetailsByRepID(teilO.KursRaumID.repGuid, sesToSaveTo);
            tblKursPool teilK3 = dbLookUp.getKursPoolByRepID(teilO.KursIDReftblKursPool.repGuid, sesToSaveTo);
            tb.allDay = teilO.allDay;
            tb.AppType = teilO.AppType;
            tb.DateKursstreichung = teilO.DateKursstreichung;
            tb.DetaillierteInfos = teilO.DetaillierteInfos;
            tb.EndTime = teilO.EndTime;
            // GuidKursID is assigned from the source object as it is, without a repGuid lookup,
            // and VeranstalterAdresse further down is treated the same way.
            tb.GuidKursID = teilO.GuidKursID;
            tb.isFull = teilO.isFull;
            tb.KursFarbe = teilO.KursFarbe;
            tb.KursGestrichen = teilO.KursGestrichen;
            // For an update these links are left as they are, so moving an existing date to
            // another room or pool is not replicated by this method.
            if (newEntry)
                tb.KursIDReftblKursPool = teilK3;
            if (newEntry)
                tb.KursOrtID = teilK;
            if (newEntry)
                tb.KursRaumID = teilK2;
            tb.Kurskurz = teilO.Kurskurz;
            tb.Kursname = teilO.Kursname;
            tb.Kursnummer = teilO.Kursnummer;
            tb.Label = teilO.Label;
            tb.notContinued = teilO.notContinued;
            tb.RecurrenceStore = teilO.RecurrenceStore;
            tb.ReminderStore = teilO.ReminderStore;
            tb.repGuid = teilO.repGuid;
            tb.SchedulerMemo = teilO.SchedulerMemo;
            tb.SchedulerMemoPlainText = teilO.SchedulerMemoPlainText;
            tb.StartTime = teilO.StartTime;
            tb.Status = teilO.Status;
            tb.StreichungsGrund = teilO.StreichungsGrund;
            tb.useEinmalkostenBeiBuchung = teilO.useEinmalkostenBeiBuchung;
            tb.useExtrakostenTabelleBeiBuchung = teilO.useExtrakostenTabelleBeiBuchung;
            tb.VeranstalterAdresse = teilO.VeranstalterAdresse;
            tb.Save();
        }

        /// <summary>
        /// Upserts a tblKursTimelineMainEntry by repGuid. Pool and room are resolved by repGuid and
        /// linked only on new rows. The source needs KursRaumID, the room's refTotblKurstandorte
        /// and KursIDReftblKursPool, because all three are read directly. Prices, names, memo,
        /// status and the web remark are copied on every call.
        /// </summary>
        public static void tblKursTimelineMainWrite(tblKursTimelineMainEntry teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblKursTimelineMainEntry teilNew = dbLookUp.getTimeLineMainEntryByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblKursTimelineMainEntry tb;

            if (newEntry)
                tb = new tblKursTimelineMainEntry(sesToSaveTo);
            else
                tb = dbLookUp.getTimeLineMainEntryByRepID(teilO.repGuid, sesToSaveTo);
            // Resolves the location through the room, so both the room and its location have to
            // exist on the source for this line to pass.
            tblKursstandorte teilK = dbLookUp.gettblKursStandorteByRepID(teilO.KursRaumID.refTotblKurstandorte.repGuid, sesToSaveTo);
            tblKursortDetails teilK2 = dbLookUp.gettblKursOrtDetailsByRepID(teilO.KursRaumID.repGuid, sesToSaveTo);
            tblKursPool teilK3 = dbLookUp.getKursPoolByRepID(teilO.KursIDReftblKursPool.repGuid, sesToSaveTo);
            tb.allDay = teilO.allDay;
            tb.AppType = teilO.AppType;
            tb.GuidKursID = teilO.GuidKursID;
            tb.isFull = teilO.isFull;
            if (newEntry)
                tb.KursIDReftblKursPool = teilK3;
            if (newEntry)
                tb.KursRaumID = teilK2;
            tb.Kurskurz = teilO.Kurskurz;
            tb.Kursname = teilO.Kursname;
            tb.Kursnummer = teilO.Kursnummer;
            tb.Label = teilO.Label;
            tb.notContinued = teilO.notContinued;
            tb.RecurrenceStore = teilO.RecurrenceStore;
            tb.ReminderStore = teilO.ReminderStore;
            tb.repGuid = teilO.repGuid;
            tb.SchedulerMemo = teilO.SchedulerMemo;
            tb.Status = teilO.Status;
            tb.BruttoPreis = teilO.BruttoPreis;
            tb.BruttoPreisReduziert = teilO.BruttoPreisReduziert;
            tb.DisplayedKursName = teilO.DisplayedKursName;
            tb.ExtraKostenTabelle = teilO.ExtraKostenTabelle;
            tb.GuidKursID = teilO.GuidKursID;
            tb.splitProcessed = teilO.splitProcessed;
            tb.useEinmalkostenBeiBuchung = teilO.useEinmalkostenBeiBuchung;
            tb.useExtrakostenTabelleBeiBuchung = teilO.useExtrakostenTabelleBeiBuchung;
            tb.hatPsychologischenPreis = teilO.hatPsychologischenPreis;
            tb.PsychologischerPreis = teilO.PsychologischerPreis;
            tb.spezielleWebBemerkung = teilO.spezielleWebBemerkung;
            tb.VeranstalterAdresse = teilO.VeranstalterAdresse;
            tb.Save();
        }

        /// <summary>
        /// Creates or updates a split copy of a main timeline entry and returns it. newEntry
        /// decides directly: true constructs a new entry, false loads the target entry with the
        /// source's repGuid, with no fallback when that returns nothing. The copy uses newDetails
        /// as its room instead of the source room, plus a caller-supplied GuidKursID and marked
        /// names. For example, Kursnummer K12 becomes K12-Split, and DisplayedKursName Yoga becomes
        /// Yoga - (Split).
        /// </summary>
        public static tblKursTimelineMainEntry tblKursTimelineMainWrite(tblKursTimelineMainEntry teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry, string guid, tblKursortDetails newDetails, double verschiebung)
        {
            if (teilO == null)
                return null;

            tblKursTimelineMainEntry tb;

            if (newEntry)
                tb = new tblKursTimelineMainEntry(sesToSaveTo);
            else
                tb = dbLookUp.getTimeLineMainEntryByRepID(teilO.repGuid, sesToSaveTo);
            
            // newDetails is dereferenced here and has to be non-null, even when newEntry is false
            // and the room is not assigned.
            tblKursstandorte teilK = newDetails.refTotblKurstandorte;
            tblKursortDetails teilK2 = newDetails;
            tblKursPool teilK3 = teilO.KursIDReftblKursPool;
            tb.allDay = teilO.allDay;
            tb.AppType = teilO.AppType;
            tb.isFull = teilO.isFull;
            // Pool and room are set only on a new split entry; updating an existing split keeps
            // its current links.
            if (newEntry)
                tb.KursIDReftblKursPool = teilK3;

            if (newEntry)
                tb.KursRaumID = teilK2;

            tb.Kurskurz = teilO.Kurskurz;
            tb.Kursname = teilO.Kursname;
            tb.Kursnummer = teilO.Kursnummer + "-Split";
            tb.Label = teilO.Label;
            tb.notContinued = teilO.notContinued;
            tb.RecurrenceStore = teilO.RecurrenceStore;
            tb.ReminderStore = teilO.ReminderStore;
            tb.SchedulerMemo = teilO.SchedulerMemo;
            tb.Status = teilO.Status;
            tb.BruttoPreis = teilO.BruttoPreis;
            tb.BruttoPreisReduziert = teilO.BruttoPreisReduziert;
            tb.DisplayedKursName = teilO.DisplayedKursName + " - (Split)";
            tb.ExtraKostenTabelle = teilO.ExtraKostenTabelle;
            // Guid.Parse throws FormatException when guid is not a valid GUID string; this happens
            // before Save, so nothing is written in that case.
            tb.GuidKursID = Guid.Parse(guid);
            tb.splitProcessed = teilO.splitProcessed;
            tb.useEinmalkostenBeiBuchung = teilO.useEinmalkostenBeiBuchung;
            tb.useExtrakostenTabelleBeiBuchung = teilO.useExtrakostenTabelleBeiBuchung;
            tb.hatPsychologischenPreis = teilO.hatPsychologischenPreis;
            tb.PsychologischerPreis = teilO.PsychologischerPreis;
            tb.spezielleWebBemerkung = teilO.spezielleWebBemerkung;
            tb.VeranstalterAdresse = teilO.VeranstalterAdresse;
            tb.isSpontanBuchung = teilO.isSpontanBuchung;

            // These four assignments come after the field copy, so they override the Status and
            // splitProcessed values copied above. A split entry always ends up unpublished, in
            // buchungsStatus.Geplant, marked splitProcessed, and with WebSpezielleKursleiterID
            // cleared, whatever the source held.
            tb.IsWebPublished = false;
            tb.Status = buchungsStatus.Geplant;
            tb.splitProcessed = true;
            tb.WebSpezielleKursleiterID = null;

            tb.Save();
            return tb;
        }

        /// <summary>
        /// Upserts a tblTarifeTeilnehmer row by repGuid. The tblMitgliedschaft row and the
        /// participant are resolved by repGuid and linked only on new rows, so both have to exist
        /// in the target beforehand. VerrechnungsID is the one link resolved through the source
        /// session: it is found by ID in sesToReadFrom first, then mapped by repGuid into the
        /// target. Besteller is remapped on every call and cleared when the source has none.
        /// </summary>
        public static void tblTarifeTeilnehmerWrite(tblTarifeTeilnehmer teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblTarifeTeilnehmer teilNew = dbLookUp.getTarifeTeilnehmerByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblTarifeTeilnehmer tb;

            if (newEntry)
                tb = new tblTarifeTeilnehmer(sesToSaveTo);
            else
                tb = dbLookUp.getTarifeTeilnehmerByRepID(teilO.repGuid, sesToSaveTo);
            // RefIDToTarif and RefToTeilnehmer are both read through their repGuid directly and
            // have to be non-null on the source.
            tblMitgliedschaft teilK = dbLookUp.getMitgliedschaftByRepID(teilO.RefIDToTarif.repGuid, sesToSaveTo);
            tblTeilnehmer teilK2 = dbLookUp.getTeilnehmerByRepID(teilO.RefToTeilnehmer.repGuid, sesToSaveTo);
            tblTarifeTeilnehmer teilK3;
            // The source's VerrechnungsID is converted with ToString and passed to getTarifByID
            // against the source session; a null VerrechnungsID throws here. Only when that finds
            // a row is its repGuid used to find the target counterpart, so teilK4 stays null
            // otherwise.
            teilK3 = dbLookUp.getTarifByID(teilO.VerrechnungsID.ToString(), sesToReadFrom);
            tblTarifeTeilnehmer teilK4 = null;
            if (teilK3 != null)
                teilK4 = dbLookUp.getTarifeTeilnehmerByRepID(teilK3.repGuid, sesToSaveTo);
            tb.Anmeldeart = teilO.Anmeldeart;
            tb.anmeldungGenerated = teilO.anmeldungGenerated;
            tb.Buchungsvermerk = teilO.Buchungsvermerk;
            tb.ContractQuitDocumentedBy = teilO.ContractQuitDocumentedBy;
            tb.ContractQuitReason = teilO.ContractQuitReason;
            tb.CountDatesLeft = teilO.CountDatesLeft;
            tb.Creator = teilO.Creator;
            tb.dateCreate = teilO.dateCreate;
            tb.dateQuitedOutOfConract = teilO.dateQuitedOutOfConract;
            tb.documentGenerated = teilO.documentGenerated;
            tb.DurchMitgliedschaftAbgerechnet = teilO.DurchMitgliedschaftAbgerechnet;
            tb.Expired = teilO.Expired;
            tb.ExtraKostenTabelle = teilO.ExtraKostenTabelle;
            tb.FromDate = teilO.FromDate;
            tb.GuidIDFromCourse = teilO.GuidIDFromCourse;
            tb.Prolongued = teilO.Prolongued;
            tb.QuitByCustomer = teilO.QuitByCustomer;
            tb.RabattCard = teilO.RabattCard;
            tb.RabattKartentext = teilO.RabattKartentext;
            tb.RabattText = teilO.RabattText;
            if (newEntry)
                tb.RefIDToTarif = teilK;
            if (newEntry)
                tb.RefToTeilnehmer = teilK2;
            tb.repGuid = teilO.repGuid;
            tb.ToDate = teilO.ToDate;
            tb.verguenstigterPreis = teilO.verguenstigterPreis;
            // If assigning the reference throws, the row is saved with no VerrechnungsID instead
            // of failing the whole write.
            try
            {
                tb.VerrechnungsID = teilK4;
            }
            catch
            {
                tb.VerrechnungsID = null;
            }
            tb.vorGemerkteVerbrauchteEinheiten = teilO.vorGemerkteVerbrauchteEinheiten;
            tblTeilnehmer teilK12 = null;
            // Unlike the participant references in tblTeilnehmerWrite, Besteller is cleared when
            // the source has none, because teilK12 stays null and is assigned unconditionally.
            if (teilO.Besteller != null)
                teilK12 = dbLookUp.getTeilnehmerByRepID(teilO.Besteller.repGuid, sesToSaveTo);
            tb.Besteller = teilK12;
            tb.documentGenerated = teilO.documentGenerated;
            tb.GroupIndex = teilO.GroupIndex;
            tb.AdditionalPricesPerProduct = teilO.AdditionalPricesPerProduct;
            tb.ZurVerrechnungGenutzt = teilO.ZurVerrechnungGenutzt;
            tb.Save();
        }

        /// <summary>
        /// Upserts a tblCashTermine row by repGuid. Besides amounts, bank data, SEPA and ESR values
        /// and booking texts, it translates two kinds of cross-row links. Object references are
        /// remapped by repGuid. The string UrsprungsIDMahnung holds a row ID, which is rewritten to
        /// the target's own ID. ReferenzTeilnehmerTarif is linked only on new rows.
        /// </summary>
        public static void tblCashTermineWrite(tblCashTermine teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblCashTermine teilNew = dbLookUp.getCashTerminByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblCashTermine tb;

            if (newEntry)
                tb = new tblCashTermine(sesToSaveTo);
            else
                tb = dbLookUp.getCashTerminByRepID(teilO.repGuid, sesToSaveTo);
            // Translating the ID takes three steps: the source value is looked up by ID in
            // sesToReadFrom, the row found is mapped by repGuid into the target, and the target
            // row's AutoIDCashTermin is stored below. For example, a source value of 57 pointing
            // to a row whose target copy has AutoIDCashTermin 112 becomes 112.
            tblCashTermine teilK = dbLookUp.getCashTerminByID(teilO.UrsprungsIDMahnung, sesToReadFrom);
            tblCashTermine teilK12 = null;
            if (teilK != null)
                teilK12 = dbLookUp.getCashTerminByRepID(teilK.repGuid, sesToSaveTo);

            // ReferenzTeilnehmerTarif has to be set on the source; its repGuid is read directly,
            // and the tblTarifeTeilnehmer row it names has to have been written to the target
            // first.
            tblTarifeTeilnehmer teilK2 = dbLookUp.getTarifeTeilnehmerByRepID(teilO.ReferenzTeilnehmerTarif.repGuid, sesToSaveTo);
            tb.AnzahlZahlungen = teilO.AnzahlZahlungen;
            tb.AnzeigeString = teilO.AnzeigeString;
            tb.Ausfuehrungstermin = teilO.Ausfuehrungstermin;
            tb.Auszahlung = teilO.Auszahlung;
            tb.Bank = teilO.Bank;
            tb.Barzahlung = teilO.Barzahlung;
            tb.bezahltAm = teilO.bezahltAm;
            tb.Blz = teilO.Blz;
            tb.Buchungsvermerk1 = teilO.Buchungsvermerk1;
            tb.Buchungsvermerk2 = teilO.Buchungsvermerk2;
            tb.Buchungsvermerk3 = teilO.Buchungsvermerk3;
            tb.CashBetrag = teilO.CashBetrag;
            tb.CreatorCashTermin = teilO.CreatorCashTermin;
            tb.dateCreateCashTermine = teilO.dateCreateCashTermine;
            tb.ESRCodierZeileKurz = teilO.ESRCodierZeileKurz;
            tb.ESRCodierZeileLang = teilO.ESRCodierZeileLang;
            tb.ESRKontoInformation = teilO.ESRKontoInformation;
            tb.ExtraKostenTabelle = teilO.ExtraKostenTabelle;
            tb.forDeletion = teilO.forDeletion;
            tb.GroupForSummaryInt = teilO.GroupForSummaryInt;
            tb.isProcessedCashTermine = teilO.isProcessedCashTermine;
            tb.Konto = teilO.Konto;
            tb.SEPAUsedEndToEndReference = teilO.SEPAUsedEndToEndReference;
            tb.BICKunde = teilO.BICKunde;
            tb.IBANKunde = teilO.IBANKunde;
            tb.KontoInhaber = teilO.KontoInhaber;
            tb.Mahnstufe = teilO.Mahnstufe;
            tb.OriginalNetto = teilO.OriginalNetto;
            tb.Ort = teilO.Ort;
            tb.processedSpecialESR = teilO.processedSpecialESR;
            tb.ProcessIDCashTermine = teilO.ProcessIDCashTermine;
            tb.Rabatt = teilO.Rabatt;
            tb.RabattkartenSpeicher = teilO.RabattkartenSpeicher;
            tb.RabattText = teilO.RabattText;
            tb.repGuid = teilO.repGuid;
            if (newEntry)
                tb.ReferenzTeilnehmerTarif = teilK2;
            tb.SockelBetragNetto = teilO.SockelBetragNetto;
            tb.SockelBetragText = teilO.SockelBetragText;
            tb.UmsatzSteuerHauptbetrag = teilO.UmsatzSteuerHauptbetrag;
            tb.UmsatzSteuerSockelBetrag = teilO.UmsatzSteuerSockelBetrag;
            tb.UmsatzsteuerWertWaehrung = teilO.UmsatzsteuerWertWaehrung;
            // When the origin row was not found in either session, teilK12 is null and the
            // dereference throws; the catch turns that into the string 0.
            try
            {
                tb.UrsprungsIDMahnung = teilK12.AutoIDCashTermin.ToString();
            }
            catch
            {
                tb.UrsprungsIDMahnung = "0";
            }
            tb.Waehrung = teilO.Waehrung;
            tb.zahlungsNummerTeilzahlung = teilO.zahlungsNummerTeilzahlung;
            // Besteller and VeranstalterAdresse are both remapped by repGuid when the source has
            // them and set to null when it does not.
            tblTeilnehmer teilK123 = null;
            if (teilO.Besteller != null)
                teilK123 = dbLookUp.getTeilnehmerByRepID(teilO.Besteller.repGuid, sesToSaveTo);
            tb.Besteller = teilK123;
            tb.BuchungsvermerkLong = teilO.BuchungsvermerkLong;
            tb.docID = teilO.docID;
            tb.dokErstelltAm = teilO.dokErstelltAm;
            tb.entwertet = teilO.entwertet;
            tb.GroupForGutschrift = teilO.GroupForGutschrift;
            tb.inBuchhaltungUebertragen = teilO.inBuchhaltungUebertragen;
            tb.inBuchhaltungUebertragenKasse = teilO.inBuchhaltungUebertragenKasse;
            tb.IsGutschrift = teilO.IsGutschrift;
            tb.AdditionalPricesPerProduct = teilO.AdditionalPricesPerProduct;
            tb.UmsatzsteuerDetailBetraege = teilO.UmsatzsteuerDetailBetraege;
            tblTeilnehmer _VeranstalterAdresse = null;
            if (teilO.VeranstalterAdresse != null)
                _VeranstalterAdresse = dbLookUp.getTeilnehmerByRepID(teilO.VeranstalterAdresse.repGuid, sesToSaveTo);
            tb.VeranstalterAdresse = _VeranstalterAdresse;
            tb.Zahlart = teilO.Zahlart;
            tb.MahngebuerGesamt = teilO.MahngebuerGesamt;
            tb.Save();
        }

        /// <summary>
        /// Upserts a tblRechnungsbetrag row by repGuid, copying amounts, tax, discount, numbering,
        /// payment type and processing flags. Its only link, ReferenzTeilnehmerTarif, is resolved
        /// by repGuid and set only on new rows. The referenced tblTarifeTeilnehmer row therefore
        /// has to be written first and has to be non-null on the source. A caller passing true gets
        /// a new row even when one exists.
        /// </summary>
        public static void tblRechnungenWrite(tblRechnungsbetrag teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblRechnungsbetrag teilNew = dbLookUp.getRechnungByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblRechnungsbetrag tb;

            if (newEntry)
                tb = new tblRechnungsbetrag(sesToSaveTo);
            else
                tb = dbLookUp.getRechnungByRepID(teilO.repGuid, sesToSaveTo);
            tblTarifeTeilnehmer teilT = dbLookUp.getTarifeTeilnehmerByRepID(teilO.ReferenzTeilnehmerTarif.repGuid, sesToSaveTo);
            tb.Abrechnungstag = teilO.Abrechnungstag;
            tb.AnzeigeString = teilO.AnzeigeString;
            tb.Bareinnahme = teilO.Bareinnahme;
            tb.Buchungstextbasal = teilO.Buchungstextbasal;
            tb.CreatorRE = teilO.CreatorRE;
            tb.dateCreateRE = teilO.dateCreateRE;
            tb.Einheiten = teilO.Einheiten;
            tb.ExtraKostenTabelle = teilO.ExtraKostenTabelle;
            tb.FortlaufendeGutschriftNumber = teilO.FortlaufendeGutschriftNumber;
            tb.FortlaufendeRENumb = teilO.FortlaufendeRENumb;
            tb.GuidDesKurses = teilO.GuidDesKurses;
            tb.NettoBetrag = teilO.NettoBetrag;
            tb.Processed = teilO.Processed;
            tb.ProcessID = teilO.ProcessID;
            tb.Rabatt = teilO.Rabatt;
            tb.RabattBetrag = teilO.RabattBetrag;
            tb.RabattkartenSpeicher = teilO.RabattkartenSpeicher;
            tb.Rechnung = teilO.Rechnung;
            tb.RechnungErzeugt = teilO.RechnungErzeugt;
            if (newEntry)
                tb.ReferenzTeilnehmerTarif = teilT;
            tb.repGuid = teilO.repGuid;
            tb.SockelBetragNetto = teilO.SockelBetragNetto;
            tb.SockelBetragText = teilO.SockelBetragText;
            tb.Steuer = teilO.Steuer;
            tb.UmsatzSteuerHauptbetrag = teilO.UmsatzSteuerHauptbetrag;
            tb.UmsatzSteuerSockelBetrag = teilO.UmsatzSteuerSockelBetrag;
            tb.UmsatzsteuerWertWaehrung = teilO.UmsatzsteuerWertWaehrung;
            tb.Zahlungsart = teilO.Zahlungsart;
            tb.Save();
        }

        /// <summary>
        /// Upserts a tblNMKurseTeilnehmer row, the link between a course date and a participant, by
        /// repGuid. Timeline and participant are resolved by repGuid and linked only on new rows.
        /// The two settlement references are found by ID in the source session and then mapped by
        /// repGuid. teilK3.repGuid and teilK5.repGuid are read directly, so the source needs a
        /// VerrechnungsID and a VerrechnungstarifTeilnahme that resolve in the source session.
        /// </summary>
        public static void tblNMTeilnehmerTermineWrite(tblNMKurseTeilnehmer teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblNMKurseTeilnehmer teilNew = dbLookUp.getKurseTeilnehmerByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblNMKurseTeilnehmer tb;

            if (newEntry)
                tb = new tblNMKurseTeilnehmer(sesToSaveTo);
            else
                tb = dbLookUp.getKurseTeilnehmerByRepID(teilO.repGuid, sesToSaveTo);
            // RefIDtblKursTimeline and RefIDtblTeilnehmer are read through their repGuid directly;
            // the course date and the participant have to be in the target before this row.
            tblKursTimeline teilK = dbLookUp.getTimeLineByRepID(teilO.RefIDtblKursTimeline.repGuid, sesToSaveTo);
            tblTeilnehmer teilK2 = dbLookUp.getTeilnehmerByRepID(teilO.RefIDtblTeilnehmer.repGuid, sesToSaveTo);
            tblTarifeTeilnehmer teilK3 = dbLookUp.getTarifByID(teilO.VerrechnungsID.ToString(), sesToReadFrom);
            tblTarifeTeilnehmer teilK4 = dbLookUp.getTarifeTeilnehmerByRepID(teilK3.repGuid, sesToSaveTo);
            tblMitgliedschaft teilK5 = dbLookUp.getMitgliedschaftByID(teilO.VerrechnungstarifTeilnahme.ToString(), sesToReadFrom);
            tblMitgliedschaft teilK6 = dbLookUp.getMitgliedschaftByRepID(teilK5.repGuid, sesToSaveTo);
            tb.AbwesenheitsGrund = teilO.AbwesenheitsGrund;
            tb.Anwesend = teilO.Anwesend;
            tb.Assistent = teilO.Assistent;
            tb.BookingDate = teilO.BookingDate;
            tb.ClosedCase = teilO.ClosedCase;
            tb.DateKursstreichung = teilO.DateKursstreichung;
            tb.GuidIDKurs = teilO.GuidIDKurs;
            tb.InAbrechnungEingetragen = teilO.InAbrechnungEingetragen;
            tb.KursGestrichen = teilO.KursGestrichen;
            tb.mitTarifVerrechnet = teilO.mitTarifVerrechnet;
            tb.mitZertifikatAbgerechnet = teilO.mitZertifikatAbgerechnet;
            if (newEntry)
                tb.RefIDtblKursTimeline = teilK;
            if (newEntry)
                tb.RefIDtblTeilnehmer = teilK2;
            tb.repGuid = teilO.repGuid;
            tb.StreichungsGrund = teilO.StreichungsGrund;
            tb.Teamleiter = teilO.Teamleiter;
            tb.Teilnehmer = teilO.Teilnehmer;
            tb.Unentschlossen = teilO.Unentschlossen;
            tb.WarteListe = teilO.WarteListe;
            tb.WarteListeProcessed = teilO.WarteListeProcessed;
            // Each settlement assignment is guarded on its own, so a failure on the first still
            // lets the second be set, and the row is saved either way.
            try
            {
                tb.VerrechnungsID = teilK4;
            }
            catch
            {
                tb.VerrechnungsID = null;
            }
            try
            {
                tb.VerrechnungstarifTeilnahme = teilK6;
            }
            catch
            {
                tb.VerrechnungstarifTeilnahme = null;
            }
            tb.Save();
        }

        /// <summary>
        /// Upserts a tblKursGruppen row by repGuid: Beschreibung, BeschreibungsTextFormatiert,
        /// Keywords, KursGruppenIcon, MetaDescription, order and repGuid. There are no references.
        /// tblTarifGruppenWrite below copies the same seven members for tblTarifGruppen.
        /// </summary>
        public static void tblKursgruppenWrite(tblKursGruppen teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblKursGruppen teilNew = dbLookUp.getKurseGruppenByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblKursGruppen tb;

            if (newEntry)
                tb = new tblKursGruppen(sesToSaveTo);
            else
                tb = dbLookUp.getKurseGruppenByRepID(teilO.repGuid, sesToSaveTo);

            tb.Beschreibung = teilO.Beschreibung;
            tb.BeschreibungsTextFormatiert = teilO.BeschreibungsTextFormatiert;
            tb.Keywords = teilO.Keywords;
            tb.KursGruppenIcon = teilO.KursGruppenIcon;
            tb.MetaDescription = teilO.MetaDescription;
            tb.order = teilO.order;
            tb.repGuid = teilO.repGuid;
            tb.Save();
        }

        /// <summary>
        /// Same seven-member upsert as tblKursgruppenWrite, for tblTarifGruppen rows matched by
        /// repGuid; a caller passing true creates a new row even when a match exists.
        /// </summary>
        public static void tblTarifGruppenWrite(tblTarifGruppen teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblTarifGruppen teilNew = dbLookUp.getTarifGruppenByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;

            tblTarifGruppen tb;

            if (newEntry)
                tb = new tblTarifGruppen(sesToSaveTo);
            else
                tb = dbLookUp.getTarifGruppenByRepID(teilO.repGuid, sesToSaveTo);

            tb.Beschreibung = teilO.Beschreibung;
            tb.BeschreibungsTextFormatiert = teilO.BeschreibungsTextFormatiert;
            tb.Keywords = teilO.Keywords;
            tb.KursGruppenIcon = teilO.KursGruppenIcon;
            tb.MetaDescription = teilO.MetaDescription;
            tb.order = teilO.order;
            tb.repGuid = teilO.repGuid;
            tb.Save();
        }

        /// <summary>
        /// Builds a duplicate of a tblTarifeTeilnehmer row in the original's own session and
        /// returns it without calling Save, so persisting it is left to the caller. References such
        /// as RefToTeilnehmer, RefIDToTarif, Besteller and VerrechnungsID are shared with the
        /// original instead of being remapped. Only repGuid differs, taken from
        /// HelperClassStreamHelper.getGuid, so repGuid matching treats the copy as a separate
        /// record. A null originalValues throws on the first line.
        /// </summary>
        public static tblTarifeTeilnehmer copyTarifeTeilnehmerVirtual(tblTarifeTeilnehmer originalValues)
        {
            tblTarifeTeilnehmer tb = new tblTarifeTeilnehmer(originalValues.Session);

            tb.abweichenderRabattkartenwert = originalValues.abweichenderRabattkartenwert;
            tb.alreadyRegisteredOnWebBooking = originalValues.alreadyRegisteredOnWebBooking;
            tb.Anmeldeart = originalValues.Anmeldeart;
            tb.anmeldungGenerated = originalValues.anmeldungGenerated;
            tb.Besteller = originalValues.Besteller;
            tb.Buchungsvermerk = originalValues.Buchungsvermerk;
            tb.CardID = originalValues.CardID;
            tb.ClassStorage = originalValues.ClassStorage;
            tb.contractAndSepaConfirmedDate = originalValues.contractAndSepaConfirmedDate;
            tb.ContractHistory = originalValues.ContractHistory;
            tb.ContractQuitDocumentedBy = originalValues.ContractQuitDocumentedBy;
            tb.ContractQuitReason = originalValues.ContractQuitReason;
            tb.CountDatesLeft = originalValues.CountDatesLeft;
            tb.courseUnitCreditMeasurement = originalValues.courseUnitCreditMeasurement;
            tb.courseUnitCredits = originalValues.courseUnitCredits;
            tb.Creator = originalValues.Creator;
            tb.CustomerLanguage = originalValues.CustomerLanguage;
            tb.dateCreate = originalValues.dateCreate;
            tb.dateQuitedOutOfConract = originalValues.dateQuitedOutOfConract;
            tb.DateToCancelTheContract = originalValues.DateToCancelTheContract;
            tb.docIDBooking = originalValues.docIDBooking;
            tb.docIDStornoDoc = originalValues.docIDStornoDoc;
            tb.documentGenerated = originalValues.documentGenerated;
            tb.DurchMitgliedschaftAbgerechnet = originalValues.DurchMitgliedschaftAbgerechnet;
            tb.EWVInformation = originalValues.EWVInformation;
            tb.Expired = originalValues.Expired;
            tb.ExtendedEWVTickets = originalValues.ExtendedEWVTickets;
            tb.ExtraKostenTabelle = originalValues.ExtraKostenTabelle;
            tb.fieldExtensions = originalValues.fieldExtensions;
            tb.FromDate = originalValues.FromDate;
            tb.getOfferUnderlayingTarif = originalValues.getOfferUnderlayingTarif;
            tb.GroupIndex = originalValues.GroupIndex;
            tb.GuidIDFromCourse = originalValues.GuidIDFromCourse;
            tb.GutscheinCode = originalValues.GutscheinCode;
            tb.GutscheinCodeUsedInOutputMedium = originalValues.GutscheinCodeUsedInOutputMedium;
            tb.gutscheinSendTo = originalValues.gutscheinSendTo;
            tb.GutschriftstarifVerrechnungsIDs = originalValues.GutschriftstarifVerrechnungsIDs;
            tb.hasConfirmedContract = originalValues.hasConfirmedContract;
            tb.hasFilledSurveyData = originalValues.hasFilledSurveyData;
            tb.isFinalAccounted = originalValues.isFinalAccounted;
            tb.KursGruppenBildung = originalValues.KursGruppenBildung;
            tb.MiFareCardUID = originalValues.MiFareCardUID;
            tb.OfferInformation = originalValues.OfferInformation;
            tb.passFailTest = originalValues.passFailTest;
            tb.PauseTimeStorage = originalValues.PauseTimeStorage;
            tb.paymentMethod = originalValues.paymentMethod;
            tb.AdditionalPricesPerProduct = originalValues.AdditionalPricesPerProduct;
            tb.Prolongued = originalValues.Prolongued;
            tb.QuitByCustomer = originalValues.QuitByCustomer;
            tb.RabattCard = originalValues.RabattCard;
            tb.RabattCardUsedWithCourseTarif = originalValues.RabattCardUsedWithCourseTarif;
            tb.RabattKartentext = originalValues.RabattKartentext;
            tb.RabattText = originalValues.RabattText;
            tb.RefIDToTarif = originalValues.RefIDToTarif;
            tb.RefToTeilnehmer = originalValues.RefToTeilnehmer;
            // The new repGuid is what separates the duplicate from the original; every other
            // value, including dates, codes and SEPA references, is identical.
            tb.repGuid = HelperClassStreamHelper.getGuid();
            tb.SEPAAlteMandatsReferences = originalValues.SEPAAlteMandatsReferences;
            tb.SEPAMandatsReference = originalValues.SEPAMandatsReference;
            tb.ToDate = originalValues.ToDate;
            tb.useGeneralCourseUnitCredits = originalValues.useGeneralCourseUnitCredits;
            tb.verguenstigterPreis = originalValues.verguenstigterPreis;
            tb.VerrechnungsID = originalValues.VerrechnungsID;
            tb.ZurVerrechnungGenutzt = originalValues.ZurVerrechnungGenutzt;

            return tb;
        }

        /// <summary>
        /// Upserts a participant by repGuid using the metadata field list instead of a hand-written
        /// property list. Both the source and an existing target are reloaded first, so the copy
        /// works from stored database values and unsaved in-memory changes on either object are
        /// discarded. Four participant references are then remapped by repGuid. For input flagged
        /// IsFromWebResource, the group membership is rebuilt from GroupIndexRepGuid.
        /// </summary>
        public static void tblTeilnehmerWriteNew(tblTeilnehmer teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry, Boolean IsFromWebResource = false)
        {
            if (teilO == null)
                return;

            {
                // bisscheneu - wegen Aktualität
                sesToReadFrom.Reload(teilO);

                // A miss creates a new participant. A hit is reloaded so that the field copy
                // starts from the stored state rather than from edits pending in the target
                // session.
                tblTeilnehmer tb = dbLookUp.getTeilnehmerByRepID(teilO.repGuid, sesToSaveTo);

                if (tb == null)
                    tb = new tblTeilnehmer(sesToSaveTo);
                else
                    sesToSaveTo.Reload(tb);

                // The filter keeps members that are not keys plus keys flagged isGuidKey, so a key
                // that is not a GUID key is never copied and the target keeps or generates its
                // own. isPrimitive below limits the copy to non-reference members; references are
                // handled after the loop. The string indexer reads and writes members by name.
                foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblTeilnehmer && (x.isKey == false || (x.isKey && x.isGuidKey))))
                {
                    // Pwd, UserName and SNUsername are copied only when the source value is
                    // non-null, so a null on the source never clears these three values in the
                    // target. Every other primitive member is copied even when it is null.
                    if (fx.PropertyName == "Pwd" || fx.PropertyName == "UserName" || fx.PropertyName == "SNUsername")
                    {
                        if (teilO[fx.PropertyName] != null)
                        {
                            if (fx.isPrimitive)
                                tb[fx.PropertyName] = teilO[fx.PropertyName];
                        }
                    }
                    else
                    {
                        if (fx.isPrimitive)
                            tb[fx.PropertyName] = teilO[fx.PropertyName];
                    }
                }                   

                

                // Each of the four references is remapped only when the source has one. A null on
                // the source leaves the target's existing link in place, and an owner not yet in
                // the target is stored as whatever the lookup returns.
                if (teilO.AnsprechpartnerFirma != null)
                {
                    var all = dbLookUp.getTeilnehmerByRepID(teilO.AnsprechpartnerFirma.repGuid, sesToSaveTo);
                    tb.AnsprechpartnerFirma = all;
                }

                if (teilO.KrankenkassenAdresse != null)
                {
                    var all = dbLookUp.getTeilnehmerByRepID(teilO.KrankenkassenAdresse.repGuid, sesToSaveTo);
                    tb.KrankenkassenAdresse = all;
                }

                if (teilO.ParentInOrganisation != null)
                {
                    var parInOrg = dbLookUp.getTeilnehmerByRepID(teilO.ParentInOrganisation.repGuid, sesToSaveTo);
                    tb.ParentInOrganisation = parInOrg;
                }


                if (teilO.CompanyGrouping != null)
                {
                    var parInCg = dbLookUp.getTeilnehmerByRepID(teilO.CompanyGrouping.repGuid, sesToSaveTo);
                    tb.CompanyGrouping = parInCg;
                }

                // solange keine Web 2 set like Referenzbezogene Eingaben implementiert sind
                // hier das autofixing
                if (IsFromWebResource)
                {

                    // Resolved in the target by repGuid, and nothing changes when it is not found.
                    // GroupIndex and GroupIndexRepGuid are always set from the participant found;
                    // Reference and ReferenceRepGuid only when tb.Payer is false. tb.Payer already
                    // holds the copied source value at this point. Worked example: that
                    // participant has TNID 205, so a non-payer gets GroupIndex 205 and Reference
                    // 205, and a payer gets GroupIndex 205 and keeps its Reference.
                    if (!String.IsNullOrEmpty(teilO.GroupIndexRepGuid))
                    {
                        var gpIR = dbLookUp.getTeilnehmerByRepID(teilO.GroupIndexRepGuid, sesToSaveTo);
                        if (gpIR != null)
                        {
                            tb.GroupIndexRepGuid = gpIR.repGuid;
                            if (!tb.Payer)
                            {
                                tb.ReferenceRepGuid = gpIR.repGuid;
                            }
                            tb.GroupIndex = gpIR.TNID;

                            if (!tb.Payer)
                            {
                                tb.Reference = gpIR.TNID;
                            }
                        }
                    }
                }
               
                tb.Save();
            }
        }

        /// <summary>
        /// Upserts a tblCourseBookingGroups row by repGuid with the same reload-then-copy steps as
        /// tblTeilnehmerWriteNew, but it has no references to remap. tblCourseBookingGroupsWriteNew
        /// further down does the same copy with FindObject and without the two reloads.
        /// </summary>
        public static void tblBookingGroupWriteNew(tblCourseBookingGroups teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry, Boolean IsFromWebResource = false)
        {
            if (teilO == null)
                return;

            // bisscheneu - wegen Aktualität
            sesToReadFrom.Reload(teilO);

            // A found target row is reloaded so that pending in-memory changes in sesToSaveTo do
            // not mix with the copied values.
            tblCourseBookingGroups tb = dbLookUp.getBookingGroupByRepID(teilO.repGuid, sesToSaveTo);

            if (tb == null)
                tb = new tblCourseBookingGroups(sesToSaveTo);
            else
                sesToSaveTo.Reload(tb);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblCourseBookingGroups && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    tb[fx.PropertyName] = teilO[fx.PropertyName];
            }          

            tb.Save();
        }

        /// <summary>
        /// Upserts a tblAdresse by repGuid from the metadata field list and links it to its owner,
        /// which is resolved by repGuid. Unlike tblAdresseWrite, the owner link is reset on every
        /// call, not only for new rows. newEntry is never read, so a match is always updated.
        /// </summary>
        public static void tblAdresseWriteNew(tblAdresse teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblAdresse teilNew = dbLookUp.getAdresseByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                teilNew = new tblAdresse(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblTeilnehmerAdressen && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }

            // An address without an owner returns before Save, so this call saves nothing for it,
            // although the copied values already sit on teilNew in the target session.
            if (teilO.RefToTblTeilnehmerAd == null)
                return;
            var x2 = dbLookUp.getTeilnehmerByRepID(teilO.RefToTblTeilnehmerAd.repGuid, sesToSaveTo);
            teilNew.RefToTblTeilnehmerAd = x2;
            teilNew.Save();
           
        }

        /// <summary>
        /// Upserts a tblTeilnehmerRelations row by repGuid, copying only primitive members. Any
        /// reference members the type may have are not remapped here, so they keep whatever the
        /// target row holds.
        /// </summary>
        public static void tblTeilnehmerRelationsWriteNew(tblTeilnehmerRelations teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblTeilnehmerRelations teilNew = dbLookUp.getTeilnehmerRelationsByRepID(teilO.repGuid, sesToSaveTo);


            if (teilNew == null)
                teilNew = new tblTeilnehmerRelations(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblTeilnehmerRelations && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }

            teilNew.Save();

        }

        /// <summary>
        /// Upserts a tblContactDetails row by repGuid. Both a null entry and one without an owner
        /// are skipped before anything is created. The owner is relinked on every call, using
        /// whatever the repGuid lookup returns if that participant has not reached the target yet.
        /// </summary>
        public static void tblContactWriteNew(tblContactDetails teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null || teilO.RefTotblTeilnehmerCD == null)
                return;
            tblContactDetails teilNew = dbLookUp.getContactDetailByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                teilNew = new tblContactDetails(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblContactDetails && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }

            tblTeilnehmer teilK = dbLookUp.getTeilnehmerByRepID(teilO.RefTotblTeilnehmerCD.repGuid, sesToSaveTo);

            teilNew.RefTotblTeilnehmerCD = teilK;

            teilNew.Save();
        }

        /// <summary>
        /// Same pattern as tblContactWriteNew for a tblKonto row: entries without
        /// RefTotblTeilnehmerKTO are skipped, primitive members come from the field list, and the
        /// owning participant is relinked by repGuid on every call.
        /// </summary>
        public static void tblKontoWriteNew(tblKonto teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null || teilO.RefTotblTeilnehmerKTO == null)
                return;
            tblKonto teilNew = dbLookUp.getKontoByRepID(teilO.repGuid, sesToSaveTo);


            if (teilNew == null)
                teilNew = new tblKonto(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblKonto && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }

            tblTeilnehmer teilK = dbLookUp.getTeilnehmerByRepID(teilO.RefTotblTeilnehmerKTO.repGuid, sesToSaveTo);
            teilNew.RefTotblTeilnehmerKTO = teilK;

            teilNew.Save();
        }

        /// <summary>
        /// Upserts a tblKursPool row and returns it. With newEntry true the repGuid lookup is
        /// skipped and a new row is always created; otherwise an existing match is updated.
        /// ShadowParent and VeranstalterAdresse are remapped by repGuid and cleared when the source
        /// has none. Any exception in the copy or the Save yields null, so the caller sees a
        /// failure only as a null return, the same as for a null input.
        /// </summary>
        public static tblKursPool tblKursPoolWriteNew(tblKursPool teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return null;

            tblKursPool teilNew = null;
            if (!newEntry)
            {
                teilNew = dbLookUp.getKursPoolByRepID(teilO.repGuid, sesToSaveTo);
            }


            if (teilNew == null)
                teilNew = new tblKursPool(sesToSaveTo);

            try
            {
                foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblKursPool && (x.isKey == false || (x.isKey && x.isGuidKey))))
                {
                    if (fx.isPrimitive)
                        teilNew[fx.PropertyName] = teilO[fx.PropertyName];
                }

                tblKursPool shadowP = null;
                tblTeilnehmer teilT = null;

                // The parent has to exist in the target already for this lookup to find it, so
                // shadow parents are to be written before the entries that point to them.
                if (teilO.ShadowParent != null)
                    shadowP = dbLookUp.getKursPoolByRepID(teilO.ShadowParent.repGuid, sesToSaveTo);

                if (teilO.VeranstalterAdresse != null)
                    teilT = dbLookUp.getTeilnehmerByRepID(teilO.VeranstalterAdresse.repGuid, sesToSaveTo);

                teilNew.ShadowParent = shadowP;

                teilNew.VeranstalterAdresse = teilT;
                teilNew.Save();

                return teilNew;
            }
            catch (Exception)
            {
                return null;
            }
           
        }

        /// <summary>
        /// Upserts a tblMitgliedschaft row by repGuid and remaps VeranstalterAdresse, clearing it
        /// when the source has none. The whole body, including the null check, sits in a try whose
        /// catch is empty. Any exception therefore ends the call quietly, with no return value to
        /// report it.
        /// </summary>
        public static void tblMitgliedschaftWriteNew(tblMitgliedschaft teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            try
            {
                if (teilO == null)
                    return;

                tblMitgliedschaft teilTarif = dbLookUp.getMitgliedschaftByRepID(teilO.repGuid, sesToSaveTo);

                if (teilTarif == null)
                    teilTarif = new tblMitgliedschaft(sesToSaveTo);


                foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblMitgliedschaft && (x.isKey == false || (x.isKey && x.isGuidKey))))
                {
                    if (fx.isPrimitive)
                        teilTarif[fx.PropertyName] = teilO[fx.PropertyName];
                }
                tblTeilnehmer veran = null;
                if (teilO.VeranstalterAdresse != null)
                    veran = dbLookUp.getTeilnehmerByRepID(teilO.VeranstalterAdresse.repGuid, sesToSaveTo);

                teilTarif.VeranstalterAdresse = veran;
                teilTarif.Save();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Insert-only link between a tblKursPool row and a tblMitgliedschaft row, matched by
        /// repGuid. An existing link ends the call without changes. A new link is also given the
        /// source's AutoIDNMKT. RefToKursPool and RefIDToTarif have to be non-null on the source,
        /// and both ends have to be in the target already.
        /// </summary>
        public static void tblNMKurseTarifeWriteNew(tblNMKurseTarife teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblNMKurseTarife teilNew = dbLookUp.getNMKurseTarifeByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                newEntry = true;
            else
                return;

            tblNMKurseTarife tb = new tblNMKurseTarife(sesToSaveTo);
            tblKursPool teilT = dbLookUp.getKursPoolByRepID(teilO.RefToKursPool.repGuid, sesToSaveTo);
            tblMitgliedschaft teilP = dbLookUp.getMitgliedschaftByRepID(teilO.RefIDToTarif.repGuid, sesToSaveTo);
            tb.AutoIDNMKT = teilO.AutoIDNMKT;
            tb.RefIDToTarif = teilP;
            tb.RefToKursPool = teilT;
            tb.repGuid = teilO.repGuid;
            tb.Save();
        }

        /// <summary>
        /// Upserts a tblKursstandorte row by repGuid with primitive members only. Locations have no
        /// references to remap, so they can be written before the rooms and course dates that point
        /// to them.
        /// </summary>
        public static void KursOrtWriteNew(tblKursstandorte teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblKursstandorte teilNew = dbLookUp.gettblKursStandorteByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                teilNew = new tblKursstandorte(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblKursstandorte && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a tblKursortDetails row by repGuid. The location is relinked on every call
        /// through both refTotblKurstandorte and tblKursstandorte. refTotblKurstandorte has to be
        /// set on the source, because its repGuid is read directly.
        /// </summary>
        public static void KursOrtDetailsWriteNew(tblKursortDetails teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblKursortDetails teilNew = dbLookUp.gettblKursOrtDetailsByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                teilNew = new tblKursortDetails(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblKursortDetails && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }


            tblKursstandorte teilK = dbLookUp.gettblKursStandorteByRepID(teilO.refTotblKurstandorte.repGuid, sesToSaveTo);

            teilNew.refTotblKurstandorte = teilK;
            teilNew.tblKursstandorte = teilK;
            teilNew.Save();
        }

        /// <summary>
        /// Upserts one course date and returns it. newEntry true always creates a new row, even
        /// when a copy with this repGuid exists. Pool, location and room are remapped only when the
        /// source has a room, and in that case location and pool have to be set too. The main entry
        /// is found by key rather than repGuid, so tblKursTimelineMainWriteNew has to have written
        /// it first, and the source's GuidKursID must not be null.
        /// </summary>
        public static tblKursTimeline tblKursTimelineWriteNew(tblKursTimeline teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return null;

            tblKursTimeline teilNew = dbLookUp.getTimeLineByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null || newEntry)
                teilNew = new tblKursTimeline(sesToSaveTo);

            var fields = centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblKursTimeline && (x.isKey == false || (x.isKey && x.isGuidKey)));
            if (fields == null)
                return null;
            foreach (fieldListXPOClasses fx in fields)
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }

            // Without a room on the source, the three links keep whatever the target row held:
            // nothing for a new row, the previous links for an update.
            if (teilO.KursRaumID != null)
            {
                tblKursstandorte teilK2 = dbLookUp.gettblKursStandorteByRepID(teilO.KursOrtID.repGuid, sesToSaveTo);
                tblKursortDetails teilK3 = dbLookUp.gettblKursOrtDetailsByRepID(teilO.KursRaumID.repGuid, sesToSaveTo);
                tblKursPool teilK4 = dbLookUp.getKursPoolByRepID(teilO.KursIDReftblKursPool.repGuid, sesToSaveTo);
                teilNew.KursIDReftblKursPool = teilK4;
                teilNew.KursOrtID = teilK2;
                teilNew.KursRaumID = teilK3;
            }
            // The key passed is the main entry's GuidKursID value, so this resolves only when the
            // target main entry carries the same GUID as the source one; otherwise the course date
            // is saved with whatever GetObjectByKey returns.
            tblKursTimelineMainEntry guidK = sesToSaveTo.GetObjectByKey<tblKursTimelineMainEntry>(teilO.GuidKursID.GuidKursID);
            tblTeilnehmer vaAdr = null;
            if (teilO.VeranstalterAdresse != null)
                vaAdr = dbLookUp.getTeilnehmerByRepID(teilO.VeranstalterAdresse.repGuid, sesToSaveTo);

            teilNew.GuidKursID = guidK;
            teilNew.VeranstalterAdresse = vaAdr;
            teilNew.Save();

            return teilNew;
        }

        /// <summary>
        /// Same as the overload above for UnitOfWork arguments; C# picks this version whenever both
        /// sessions are statically typed as UnitOfWork. Here each of the three reference lookups
        /// runs in its own try with an empty catch. A missing location, room or pool therefore
        /// leaves only that one link unchanged instead of aborting the whole write. The main-entry
        /// lookup below is not guarded.
        /// </summary>
        public static tblKursTimeline tblKursTimelineWriteNew(tblKursTimeline teilO, UnitOfWork sesToSaveTo, UnitOfWork sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return null;

            tblKursTimeline teilNew = dbLookUp.getTimeLineByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null || newEntry)
                teilNew = new tblKursTimeline(sesToSaveTo);

            var fields = centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblKursTimeline && (x.isKey == false || (x.isKey && x.isGuidKey)));
            if (fields == null)
                return null;
            foreach (fieldListXPOClasses fx in fields)
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }

            if (teilO.KursRaumID != null)
            {
                try
                {
                    tblKursPool teilK4 = dbLookUp.getKursPoolByRepID(teilO.KursIDReftblKursPool.repGuid, sesToSaveTo);
                    teilNew.KursIDReftblKursPool = teilK4;
                }
                catch
                {
                }
                try
                {
                    tblKursstandorte teilK2 = dbLookUp.gettblKursStandorteByRepID(teilO.KursOrtID.repGuid, sesToSaveTo);
                    teilNew.KursOrtID = teilK2;
                }
                catch
                {
                }
                try
                {
                    tblKursortDetails teilK3 = dbLookUp.gettblKursOrtDetailsByRepID(teilO.KursRaumID.repGuid, sesToSaveTo);
                    teilNew.KursRaumID = teilK3;
                }
                catch
                {
                }
            }
            tblKursTimelineMainEntry guidK = sesToSaveTo.GetObjectByKey<tblKursTimelineMainEntry>(teilO.GuidKursID.GuidKursID);
            tblTeilnehmer vaAdr = null;
            if (teilO.VeranstalterAdresse != null)
                vaAdr = dbLookUp.getTeilnehmerByRepID(teilO.VeranstalterAdresse.repGuid, sesToSaveTo);

            teilNew.GuidKursID = guidK;
            teilNew.VeranstalterAdresse = vaAdr;
            teilNew.Save();

            return teilNew;
        }

        /// <summary>
        /// Upserts a tblKursTimelineMainEntry and returns it, or null when the source is null or
        /// has an empty Kursname. A missing repGuid match falls back to a lookup by GuidKursID.
        /// Pool and room are remapped except for entries whose Kursname contains internal
        /// Appointment, which end with both links null. WebSpezielleKursleiterID and
        /// VeranstalterAdresse are remapped by repGuid or cleared when the source has none.
        /// </summary>
        public static tblKursTimelineMainEntry tblKursTimelineMainWriteNew(tblKursTimelineMainEntry teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return null;

            if (string.IsNullOrEmpty(teilO.Kursname))
                return null;

            tblKursTimelineMainEntry teilNew = dbLookUp.getTimeLineMainEntryByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null || newEntry)
            {
                // kann schief sein durch unbekannte Fehler innerhalb des Systems
                teilNew = dbLookUp.getMaintimelineByGuid(teilO.GuidKursID, sesToSaveTo);
                if (teilNew == null)
                    teilNew = new tblKursTimelineMainEntry(sesToSaveTo);
            }

            // newEntry true overrides both lookups above, so such a call always creates a new
            // entry and never updates one.
            if (newEntry)
                teilNew = new tblKursTimelineMainEntry(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblKursTimelineMainEntry && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            tblKursortDetails teilK2 = null;
            tblKursPool teilK4 = null;
            // String.Contains is an ordinal, case-sensitive match. For example, Kursname internal
            // Appointment Team skips both lookups and leaves pool and room null. Internal
            // appointment does not match, so it needs KursRaumID and KursIDReftblKursPool on the
            // source.
            if (!teilO.Kursname.Contains("internal Appointment"))
            {
                teilK2 = dbLookUp.gettblKursOrtDetailsByRepID(teilO.KursRaumID.repGuid, sesToSaveTo);
                teilK4 = dbLookUp.getKursPoolByRepID(teilO.KursIDReftblKursPool.repGuid, sesToSaveTo);
            }
            tblTeilnehmer teilT = null;
            if (teilO.WebSpezielleKursleiterID != null)
                teilT = dbLookUp.getTeilnehmerByRepID(teilO.WebSpezielleKursleiterID.repGuid, sesToSaveTo);

            tblTeilnehmer vaAdr = null;
            if (teilO.VeranstalterAdresse != null)
                vaAdr = dbLookUp.getTeilnehmerByRepID(teilO.VeranstalterAdresse.repGuid, sesToSaveTo);


            // For new entries this line is skipped, so their GuidKursID comes only from the field
            // copy above or from the new object's own initial value.
            if (!newEntry)
                teilNew.GuidKursID = teilO.GuidKursID;

            teilNew.KursIDReftblKursPool = teilK4;
            teilNew.KursRaumID = teilK2;
            teilNew.VeranstalterAdresse = vaAdr;
            teilNew.WebSpezielleKursleiterID = teilT;

            // If the save fails with a message containing "Duplicate", the entry gets a fresh
            // GuidKursID and is saved once more. Any other failure is passed on to the caller.
            try
            {
                teilNew.Save();
            }
            catch (Exception ex)
            {
                // A null InnerException makes the comparison false, so such failures are rethrown
                // too. The retry saves only once, and a second failure propagates to the caller.
                if (ex.InnerException?.ToString().Contains("Duplicate") == true)
                {
                    teilNew.GuidKursID = Guid.Parse(HelperClassStreamHelper.getGuid());
                    teilNew.Save();
                }
                else
                    throw;
            }
           
            return teilNew;
        }

        /// <summary>
        /// Upserts a tblTarifeTeilnehmer row by repGuid and returns it. It returns null when the
        /// source is null, has no RefToTeilnehmer, that participant is not in the target yet, or
        /// any exception occurs. Field copies that throw are written to the console and skipped, so
        /// one bad member does not stop the others. tblCashTermineWriteNew and tblOrdersWriteNew
        /// call it to fill in a tariff row they find missing.
        /// </summary>
        public static tblTarifeTeilnehmer tblTarifeTeilnehmerWriteNew(tblTarifeTeilnehmer teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            try
            {
                if (teilO == null)
                    return null;

                tblTarifeTeilnehmer teilNew = dbLookUp.getTarifeTeilnehmerByRepID(teilO.repGuid, sesToSaveTo);

                if (teilNew == null)
                    teilNew = new tblTarifeTeilnehmer(sesToSaveTo);

                foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblTarifeTeilnehmer && (x.isKey == false || (x.isKey && x.isGuidKey))))
                {
                    try
                    {
                        if (fx.isPrimitive)
                            teilNew[fx.PropertyName] = teilO[fx.PropertyName];
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                }

                // RefIDToTarif is remapped only when the source has one; a null leaves the
                // target's current link in place.
                if (teilO.RefIDToTarif != null)
                {
                    tblMitgliedschaft teilM = dbLookUp.getMitgliedschaftByRepID(teilO.RefIDToTarif.repGuid, sesToSaveTo);
                    teilNew.RefIDToTarif = teilM;
                }
                // Both early returns leave the copied values on teilNew without calling Save, so
                // the participant has to be written first for the row to be stored.
                if (teilO.RefToTeilnehmer == null)
                    return null;

                tblTeilnehmer teilT = dbLookUp.getTeilnehmerByRepID(teilO.RefToTeilnehmer.repGuid, sesToSaveTo);
                

                if (teilT == null)
                {
                    return null;
                }
                tblTarifeTeilnehmer verrT = null;
                tblTarifeTeilnehmer verrT2 = null;
                // The settlement tariff is looked up by its source AutoID in the source session.
                // It is then mapped through repGuid to its copy in the target.
                if (teilO.VerrechnungsID != null)
                    verrT = dbLookUp.getTarifByID(teilO.VerrechnungsID.AutoIDNMTeilnehmerTarife.ToString(), sesToReadFrom);

                if (verrT != null)
                    verrT2 = dbLookUp.getTarifeTeilnehmerByRepID(verrT.repGuid, sesToSaveTo);
                // GuidIDFromCourse is matched by the main entry's GUID rather than by repGuid, so
                // the main entry has to be in the target with the same GuidKursID; it is cleared
                // when the source has none.
                tblKursTimelineMainEntry gui = null;
                if (teilO.GuidIDFromCourse != null)
                    gui = dbLookUp.getMaintimelineByGuid(teilO.GuidIDFromCourse.GuidKursID.ToString(), sesToSaveTo);

                tblTeilnehmer teilT4 = null;
                if (teilO.Besteller != null)
                    teilT4 = dbLookUp.getTeilnehmerByRepID(teilO.Besteller.repGuid, sesToSaveTo);
                // Besteller and Applicant are each remapped by repGuid and set to null when the
                // source has none.
                teilNew.Besteller = teilT4;

                tblTeilnehmer teilT5 = null;
                if (teilO.Applicant != null)
                    teilT5 = dbLookUp.getTeilnehmerByRepID(teilO.Applicant.repGuid, sesToSaveTo);
                teilNew.Applicant = teilT5;

                teilNew.GuidIDFromCourse = gui;
                teilNew.RefToTeilnehmer = teilT;
                try
                {
                    teilNew.VerrechnungsID = verrT2;
                }
                catch
                {
                    teilNew.VerrechnungsID = null;
                }
                teilNew.Save();

                return teilNew;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Always creates a new tblTarifeTeilnehmer row in the target and resolves the same
        /// references as tblTarifeTeilnehmerWriteNew. It skips the lookup for an existing row and
        /// the participant checks, and it has no outer exception handling, so errors reach the
        /// caller. RefToTeilnehmer has to be set on the source because its repGuid is read
        /// directly.
        /// </summary>
        public static tblTarifeTeilnehmer tblTarifeTeilnehmerWriteNewCopy(tblTarifeTeilnehmer teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return null;

            tblTarifeTeilnehmer teilNew = new tblTarifeTeilnehmer(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblTarifeTeilnehmer && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }

            if (teilO.RefIDToTarif != null)
            {
                tblMitgliedschaft teilM = dbLookUp.getMitgliedschaftByRepID(teilO.RefIDToTarif.repGuid, sesToSaveTo);
                teilNew.RefIDToTarif = teilM;
            }

            tblTeilnehmer teilT = dbLookUp.getTeilnehmerByRepID(teilO.RefToTeilnehmer.repGuid, sesToSaveTo);
            tblTarifeTeilnehmer verrT = null;
            tblTarifeTeilnehmer verrT2 = null;
            if (teilO.VerrechnungsID != null)
                verrT = dbLookUp.getTarifByID(teilO.VerrechnungsID.AutoIDNMTeilnehmerTarife.ToString(), sesToReadFrom);

            if (verrT != null)
                verrT2 = dbLookUp.getTarifeTeilnehmerByRepID(verrT.repGuid, sesToSaveTo);
            tblKursTimelineMainEntry gui = null;
            if (teilO.GuidIDFromCourse != null)
                gui = dbLookUp.getMaintimelineByGuid(teilO.GuidIDFromCourse.GuidKursID.ToString(), sesToSaveTo);

            tblTeilnehmer teilT4 = null;
            if (teilO.Besteller != null)
                teilT4 = dbLookUp.getTeilnehmerByRepID(teilO.Besteller.repGuid, sesToSaveTo);
            teilNew.Besteller = teilT4;

            tblTeilnehmer teilT5 = null;
            if (teilO.Applicant != null)
                teilT5 = dbLookUp.getTeilnehmerByRepID(teilO.Applicant.repGuid, sesToSaveTo);
            teilNew.Applicant = teilT5;

            teilNew.GuidIDFromCourse = gui;
            teilNew.RefToTeilnehmer = teilT;
            try
            {
                teilNew.VerrechnungsID = verrT2;
            }
            catch
            {
                teilNew.VerrechnungsID = null;
            }
            teilNew.Save();

            return teilNew;
        }


        /// <summary>
        /// Upserts a tblCashTermine row and returns it, or null on a null source, a tariff row that
        /// cannot be resolved, or any exception. New rows, and every row when newEntry is true, get
        /// a fresh repGuid before the field copy. If the field list includes repGuid, the copy then
        /// overwrites it with the source value. UrsprungsIDMahnung is translated as in
        /// tblCashTermineWrite, but a missing origin becomes an empty string here, not 0.
        /// </summary>
        public static tblCashTermine tblCashTermineWriteNew(tblCashTermine teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            try
            {
                if (teilO == null)
                    return null;



                tblCashTermine teilNew = dbLookUp.getCashTerminByRepID(teilO.repGuid, sesToSaveTo);

                if (teilNew == null || newEntry)
                {
                    teilNew = new tblCashTermine(sesToSaveTo);
                    teilNew.repGuid = HelperClassStreamHelper.getGuid();
                }

                foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblCashTermin && (x.isKey == false || (x.isKey && x.isGuidKey))))
                {
                    if (fx.isPrimitive)
                        teilNew[fx.PropertyName] = teilO[fx.PropertyName];
                }

                tblCashTermine teilk1 = dbLookUp.getCashTerminByID(teilO.UrsprungsIDMahnung, sesToReadFrom);
                tblCashTermine teilK12 = null;
                if (teilk1 != null)
                    teilK12 = dbLookUp.getCashTerminByRepID(teilk1.repGuid, sesToSaveTo);

                // Retry loop, traced. If the tariff row is missing, it is written from the source
                // via tblTarifeTeilnehmerWriteNew, and a null result returns null. On the first
                // pass wh is 0, so the thread sleeps 5000 ms, wh becomes 1 and the lookup repeats.
                // If the row is still missing, the second pass writes it again and then returns
                // null because wh is 1. At most one wait happens per call.
                int wh = 0;
                var teilK2 = dbLookUp.getTarifeTeilnehmerByRepID(teilO.ReferenzTeilnehmerTarif.repGuid, sesToSaveTo);
                while (teilK2 == null)
                {
                    tblTarifeTeilnehmer teilT2Rep = dbLookUp.getTarifeTeilnehmerByRepID(teilO.ReferenzTeilnehmerTarif.repGuid, sesToReadFrom);
                    tblTarifeTeilnehmer hh = tblTarifeTeilnehmerWriteNew(teilT2Rep, sesToSaveTo, sesToReadFrom, false);
                    if (hh == null || wh != 0)
                        return null;
                    System.Threading.Thread.Sleep(5000);
                    wh++;
                    teilK2 = dbLookUp.getTarifeTeilnehmerByRepID(teilO.ReferenzTeilnehmerTarif.repGuid, sesToSaveTo);
                }
                tblTeilnehmer teilT = null;
                if (teilO.Besteller != null)
                    teilT = dbLookUp.getTeilnehmerByRepID(teilO.Besteller.repGuid, sesToSaveTo);

                teilNew.Besteller = teilT;
                teilNew.ReferenzTeilnehmerTarif = teilK2;
                try
                {
                    // An empty string marks a row with no origin; the catch with 0 applies only if
                    // building the string itself throws.
                    teilNew.UrsprungsIDMahnung = teilK12 != null ? teilK12.AutoIDCashTermin.ToString() : "";
                }
                catch
                {
                    teilNew.UrsprungsIDMahnung = "0";
                }
                // UrsprungsrechungsID is copied as it is, not translated to a target ID like
                // UrsprungsIDMahnung.
                teilNew.UrsprungsrechungsID = teilO.UrsprungsrechungsID;
                tblTeilnehmer _VeranstalterAdresse = null;
                if (teilO.VeranstalterAdresse != null)
                    _VeranstalterAdresse = dbLookUp.getTeilnehmerByRepID(teilO.VeranstalterAdresse.repGuid, sesToSaveTo);

                teilNew.VeranstalterAdresse = _VeranstalterAdresse;


                teilNew.Save();

                return teilNew;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Upserts a tblNMKurseTeilnehmer row by repGuid and returns it, or null on a null source
        /// or any exception, whose message goes to the console. newEntry true always creates a new
        /// row. Unlike tblNMTeilnehmerTermineWrite, the settlement references are mapped straight
        /// from the source objects' repGuid, without an ID lookup in the source session, and stay
        /// null when the source has none.
        /// </summary>
        public static tblNMKurseTeilnehmer tblNMTeilnehmerTermineWriteNew(tblNMKurseTeilnehmer teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            try
            {
                if (teilO == null)
                    return null;

                // Writes the source row's AutoIDNMKursTeilnehmer to the console before any other
                // work, one line per call.
                Console.WriteLine(teilO.AutoIDNMKursTeilnehmer);


                tblNMKurseTeilnehmer teilNew = dbLookUp.getKurseTeilnehmerByRepID(teilO.repGuid, sesToSaveTo);


                if (teilNew == null || newEntry)
                    teilNew = new tblNMKurseTeilnehmer(sesToSaveTo);

                // Each field copy is wrapped in its own empty catch, so a member that fails to
                // copy is skipped without a trace while the rest continue.
                foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblNMKurseTeilnehmer && (x.isKey == false || (x.isKey && x.isGuidKey))))
                {
                    try
                    {
                        if (fx.isPrimitive)
                            teilNew[fx.PropertyName] = teilO[fx.PropertyName];
                    }
                    catch
                    {

                    }
                }
                // Course date and participant are relinked on every call, not only for new rows;
                // both source references have to be non-null, or the outer catch returns null.
                tblKursTimeline teilK2 = dbLookUp.getTimeLineByRepID(teilO.RefIDtblKursTimeline.repGuid, sesToSaveTo);
                tblTeilnehmer teilK22 = dbLookUp.getTeilnehmerByRepID(teilO.RefIDtblTeilnehmer.repGuid, sesToSaveTo);

                tblTarifeTeilnehmer teilT = teilO.VerrechnungsID;
                tblTarifeTeilnehmer teilT2 = null;
                if (teilT != null)
                    teilT2 = dbLookUp.getTarifeTeilnehmerByRepID(teilT.repGuid, sesToSaveTo);

                tblMitgliedschaft teilT3 = teilO.VerrechnungstarifTeilnahme;
                tblMitgliedschaft teilT4 = null;
                if (teilT3 != null)
                    teilT4 = dbLookUp.getMitgliedschaftByRepID(teilT3.repGuid, sesToSaveTo);
                teilNew.RefIDtblKursTimeline = teilK2;
                teilNew.RefIDtblTeilnehmer = teilK22;
                try
                {
                    teilNew.VerrechnungsID = teilT2;
                }
                catch
                {
                    teilNew.VerrechnungsID = null;
                }
                try
                {
                    teilNew.VerrechnungstarifTeilnahme = teilT4;
                }
                catch
                {
                    teilNew.VerrechnungstarifTeilnahme = null;
                }

                teilNew.Save();
                return teilNew;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Upserts a tblCourseCategory row by repGuid, copying only the primitive members listed
        /// for it; there are no references to remap.
        /// </summary>
        public static void tblKursCategoryWriteNew(tblCourseCategory teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblCourseCategory teilNew = dbLookUp.getKursCategoryByRepID(teilO.repGuid, sesToSaveTo);


            if (teilNew == null)
                teilNew = new tblCourseCategory(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblCourseCategory && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a tblCoursGroupingDetailed row by repGuid with primitive members only; newEntry
        /// is never read, so a match is always updated.
        /// </summary>
        public static void tblKursGroupDetailWriteNew(tblCoursGroupingDetailed teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblCoursGroupingDetailed teilNew = dbLookUp.getKursGroupDetailsByRepID(teilO.repGuid, sesToSaveTo);

            if (teilNew == null)
                teilNew = new tblCoursGroupingDetailed(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblCoursGroupingDetailed && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }

            teilNew.Save();
        }

        /// <summary>
        /// Field-list counterpart of tblKursgruppenWrite: it matches by repGuid and copies every
        /// primitive member listed for tblKursGruppen, not just the seven fixed ones.
        /// </summary>
        public static void tblKursgruppenWriteNew(tblKursGruppen teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblKursGruppen teilNew = dbLookUp.getKurseGruppenByRepID(teilO.repGuid, sesToSaveTo);


            if (teilNew == null)
                teilNew = new tblKursGruppen(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblKursGruppen && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();
        }

        /// <summary>
        /// Field-list counterpart of tblTarifGruppenWrite for tblTarifGruppen rows matched by
        /// repGuid.
        /// </summary>
        public static void tblTarifGruppenWriteNew(tblTarifGruppen teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblTarifGruppen teilNew = dbLookUp.getTarifGruppenByRepID(teilO.repGuid, sesToSaveTo);


            if (teilNew == null)
                teilNew = new tblTarifGruppen(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblTarifGruppen && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a tblTarifCategories row by repGuid; the field list is selected with
        /// propClass.tblTarifCategory.
        /// </summary>
        public static void tblTarifCategoryWriteNew(tblTarifCategories teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblTarifCategories teilNew = dbLookUp.getTarifCategoryByRepID(teilO.repGuid, sesToSaveTo);


            if (teilNew == null)
                teilNew = new tblTarifCategories(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblTarifCategory && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a tblDebitorenKreditorenManagement row by repGuid and relinks its participant on
        /// every call. RefTotblTeilnehmerDeKr has to be set on the source, since its repGuid is
        /// read directly.
        /// </summary>
        public static void tblDebitorenKreditorenManagementWriteNew(tblDebitorenKreditorenManagement teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblDebitorenKreditorenManagement teilNew = dbLookUp.getKreditorenDebitorenByRepID(teilO.repGuid, sesToSaveTo);


            if (teilNew == null)
                teilNew = new tblDebitorenKreditorenManagement(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblDebitorenKreditorenManagement && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            tblTeilnehmer teilZ = dbLookUp.getTeilnehmerByRepID(teilO.RefTotblTeilnehmerDeKr.repGuid, sesToSaveTo);
            teilNew.RefTotblTeilnehmerDeKr = teilZ;
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a basket matched by its key OrderID, not by repGuid, so the target row is found
        /// only when it carries the same OrderID as the source. Returns the saved basket, or null
        /// for a null source.
        /// </summary>
        public static tblShoppingBasket tblShoppingBasketWriteNew(tblShoppingBasket teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return null;

            tblShoppingBasket teilNew = null;
            
            teilNew = sesToSaveTo.GetObjectByKey<tblShoppingBasket>(teilO.OrderID);

            if (teilNew == null)
                teilNew = new tblShoppingBasket(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblShoppingBasket && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();

            return teilNew;
        }

        /// <summary>
        /// Upserts a generated document and returns it, or null for a null source or for
        /// centralStorageID 10650, which is always skipped. With newEntry true the repGuid lookup
        /// is skipped and a new row is created. The owning participant is remapped by repGuid only
        /// when the source has one; otherwise the target row keeps its current owner.
        /// </summary>
        public static centralGeneratedDocuments centralGeneratedDocumentsWriteNew(centralGeneratedDocuments teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry,Boolean AutoSaveSuperior = false)
        {
            if (teilO == null)
                return null;
            // 10650 entfernen
            if (teilO.centralStorageID == 10650)
                return null;



            centralGeneratedDocuments teilNew = null;
            if (!newEntry)
            {
                teilNew = dbLookUp.getCentralGeneratedDocsByRepID(teilO.repGuid, sesToSaveTo);
            }

            if (teilNew == null)
                teilNew = new centralGeneratedDocuments(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblCentralGeneratedDocuments && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            if (teilO.RefTotblTeilnehmerGD != null)
            {
                tblTeilnehmer teilT = dbLookUp.getTeilnehmerByRepID(teilO.RefTotblTeilnehmerGD.repGuid, sesToSaveTo);
                teilNew.RefTotblTeilnehmerGD = teilT;
            }

            teilNew.Save();

            return teilNew;
        }



        /// <summary>
        /// Writes a generated document together with its owner. The owner participant is written
        /// first, so centralGeneratedDocumentsWriteNew can find it by repGuid. If a document with
        /// the same centralStorageID already exists in the target, the method stops, so existing
        /// documents are never updated; the owner has still been written. Otherwise the document is
        /// written with newEntry true, which always adds a row.
        /// </summary>
        public static void centralGeneratedDocumentsToTargetDB(centralGeneratedDocuments cgd, Session sesToSaveTo, Session sesToReadFrom, bool newEntry, Boolean AutoSaveSuperior = false)
        {
            if (cgd == null)
            {
                return;
            }

            var teilO = cgd.RefTotblTeilnehmerGD;
            // tblTeilnehmerWriteNew returns at once for a null owner, so documents without an
            // owner still pass on to the existence check.
            tblTeilnehmerWriteNew(teilO, sesToSaveTo, sesToReadFrom, true, false);

            var cgdTarget = sesToSaveTo.FindObject<centralGeneratedDocuments>(new DevExpress.Data.Filtering.BinaryOperator("centralStorageID", cgd.centralStorageID));

            if (cgdTarget != null)
            {
                return;
            }

           centralGeneratedDocumentsWriteNew(cgd, sesToSaveTo, sesToReadFrom, true,false);
        }



        /// <summary>
        /// Same as centralGeneratedDocumentsWriteNew, but writes into
        /// centralGeneratedDocumentsBackupStore, matched by repGuid, and links the owner through
        /// RefTotblTeilnehmerGDBackup. It uses the field list of tblCentralGeneratedDocuments, so
        /// the backup type is addressed with the member names of the document type.
        /// centralStorageID 10650 is skipped here as well.
        /// </summary>
        public static centralGeneratedDocumentsBackupStore centralGeneratedDocumentsBackupNew(centralGeneratedDocuments teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry, Boolean AutoSaveSuperior = false)
        {
            if (teilO == null)
                return null;
            // 10650 entfernen
            if (teilO.centralStorageID == 10650)
                return null;


            centralGeneratedDocumentsBackupStore teilNew = null;
            if (!newEntry)
            {
                teilNew = dbLookUp.getCentralGeneratedBackupDocsByRepID(teilO.repGuid, sesToSaveTo);
            }

            if (teilNew == null)
                teilNew = new centralGeneratedDocumentsBackupStore(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblCentralGeneratedDocuments && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }

            if (teilO.RefTotblTeilnehmerGD != null)
            {
                tblTeilnehmer teilT = dbLookUp.getTeilnehmerByRepID(teilO.RefTotblTeilnehmerGD.repGuid, sesToSaveTo);
                teilNew.RefTotblTeilnehmerGDBackup = teilT;
            }

            teilNew.Save();

            return teilNew;
        }

        /// <summary>
        /// Creates a new Audit in the target with the source's primitive values, plus a new
        /// ModificationInfo for each of the source's modifications. There is no lookup, so calling
        /// it twice for one audit yields two copies. The audit is saved before its modifications,
        /// so each ModificationInfo links to an audit the session already holds as saved.
        /// </summary>
        public static Audit auditToTargetDB(Audit oldAudit, Session sesToSaveTo, Session sesToReadFrom, bool newEntry, Boolean AutoSaveSuperior = false)
        {
            if (oldAudit == null)
                return null;
           
            Audit newAudit = new Audit(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblAudit && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    newAudit[fx.PropertyName] = oldAudit[fx.PropertyName];
            }
    
            newAudit.Save();

            // The modifications are read from the source audit; each copy gets its primitive
            // values from the tblAuditChanges field list and is attached to newAudit, not to the
            // source audit.
            foreach (ModificationInfo sss in oldAudit.Modifications)
            {
                ModificationInfo audStore = new ModificationInfo(sesToSaveTo);
                foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblAuditChanges && (x.isKey == false || (x.isKey && x.isGuidKey))))
                {
                    if (fx.isPrimitive)
                        audStore[fx.PropertyName] = sss[fx.PropertyName];
                }
                audStore.Audit = newAudit;
                audStore.Save();
            }

            return newAudit;
        }

        /// <summary>
        /// Upserts a centralStorageEngine row matched by repGuid through FindObject, with primitive
        /// members only.
        /// </summary>
        public static void centralStorageEngineWriteNew(centralStorageEngine teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            centralStorageEngine teilNew = sesToSaveTo.FindObject<centralStorageEngine>(new DevExpress.Data.Filtering.BinaryOperator("repGuid", teilO.repGuid));

            if (teilNew == null)
                teilNew = new centralStorageEngine(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblCentralStorageEngine && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a tblCommonStorages row matched by id, so the target row is found only when it
        /// carries the same id as the source.
        /// </summary>
        public static void tblCommonStoragesWriteNew(tblCommonStorages teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

           

            tblCommonStorages teilNew = sesToSaveTo.FindObject<tblCommonStorages>(new DevExpress.Data.Filtering.BinaryOperator("id", teilO.id));

            if (teilNew == null)
                teilNew = new tblCommonStorages(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblCommonStorages && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a tblKontaktformular row matched by AutoID, copying its members one by one
        /// instead of through the field list. AutoID is copied as well, which lets the AutoID
        /// lookup find this row again on the next call.
        /// </summary>
        public static void tblKontaktformularWriteNew(tblKontaktformular teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;
            tblKontaktformular teilNew = sesToSaveTo.FindObject<tblKontaktformular>(new DevExpress.Data.Filtering.BinaryOperator("AutoID", teilO.AutoID));

            if (teilNew == null)
                newEntry = true;

            if (newEntry)
            {

                XPQuery<tblKontaktformular> ts = new XPQuery<tblKontaktformular>(sesToSaveTo);
                var max = ts.Max(x => x.AutoID);

                if (max + 1 != teilO.AutoID)
                {
                    teilNew = new tblKontaktformular(sesToSaveTo);
                }
                else
                {
                    teilNew = new tblKontaktformular(sesToSaveTo);
                }
            }

            else
                teilNew = sesToSaveTo.FindObject<tblKontaktformular>(new DevExpress.Data.Filtering.BinaryOperator("ID", teilO.AutoID));

            // These assignments run for both new and existing rows; the form has no references to
            // remap.
            teilNew.anmeldungGeladen = teilO.anmeldungGeladen;
            teilNew.anmeldungGeladenVon = teilO.anmeldungGeladenVon;
            teilNew.Anrede = teilO.Anrede;
            teilNew.AutoID = teilO.AutoID;
            teilNew.BitteAnrufen = teilO.BitteAnrufen;
            teilNew.BittePost = teilO.BittePost;
            teilNew.DatensatzUebertragen = teilO.DatensatzUebertragen;
            teilNew.Email = teilO.Email;
            teilNew.GuidKurs = teilO.GuidKurs;
            teilNew.Hausnummer = teilO.Hausnummer;
            teilNew.Landeskennzeichen = teilO.Landeskennzeichen;
            teilNew.Mitteilung = teilO.Mitteilung;
            teilNew.Nachname = teilO.Nachname;
            teilNew.Newsletter = teilO.Newsletter;
            teilNew.PLZ = teilO.PLZ;
            teilNew.Strasse = teilO.Strasse;
            teilNew.Telefon = teilO.Telefon;
            teilNew.Vorname = teilO.Vorname;
            teilNew.Wohnort = teilO.Wohnort;
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a tblCourseBookingGroups row matched by repGuid through FindObject, without the
        /// reloads done by tblBookingGroupWriteNew.
        /// </summary>
        public static void tblCourseBookingGroupsWriteNew(tblCourseBookingGroups teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblCourseBookingGroups teilNew = sesToSaveTo.FindObject<tblCourseBookingGroups>(new DevExpress.Data.Filtering.BinaryOperator("repGuid", teilO.repGuid));
            
            if (teilNew == null)
                teilNew = new tblCourseBookingGroups(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblCourseBookingGroups && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a tbl_login row matched by repGuid. LinkToAdresses is remapped by repGuid when
        /// the source has one; a null source link leaves the target's link untouched.
        /// </summary>
        public static void tbl_loginWriteNew(tbl_login teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tbl_login teilNew = sesToSaveTo.FindObject<tbl_login>(new DevExpress.Data.Filtering.BinaryOperator("repGuid", teilO.repGuid));

            if (teilNew == null)
                teilNew = new tbl_login(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tbl_login && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            if(teilO.LinkToAdresses!=null)
            {
                tblTeilnehmer zTn = dbLookUp.getTeilnehmerByRepID(teilO.LinkToAdresses.repGuid, sesToSaveTo);
                teilNew.LinkToAdresses = zTn;
            }
            teilNew.Save();
        }


        /// <summary>
        /// Upserts a tblTeilnehmerCommonStorages row matched by repGuid. RefTotblTeilnehmer is
        /// remapped by repGuid only when the source has one, so a null keeps the target's current
        /// link.
        /// </summary>
        public static void tblTeilnehmerCommonStorageNew(tblTeilnehmerCommonStorages teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblTeilnehmerCommonStorages teilNew = sesToSaveTo.FindObject<tblTeilnehmerCommonStorages>(new DevExpress.Data.Filtering.BinaryOperator("repGuid", teilO.repGuid));

            if (teilNew == null)
                teilNew = new tblTeilnehmerCommonStorages(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblTeilnehmerCommonStorages && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            if (teilO.RefTotblTeilnehmer != null)
            {
                tblTeilnehmer zTn = dbLookUp.getTeilnehmerByRepID(teilO.RefTotblTeilnehmer.repGuid, sesToSaveTo);
                teilNew.RefTotblTeilnehmer = zTn;
            }
            teilNew.Save();
        }

        /// <summary>
        /// Always creates a new order from the source and returns it after Save. Members whose
        /// names contain repGuid or isActive are skipped. This is a substring test, so a member
        /// named, say, isActiveUntil would be skipped too. TarifReference is remapped by repGuid
        /// and has to be set on the source.
        /// </summary>
        public static tblOrders tblOrdersWriteNewCopy(tblOrders teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return null;

            tblOrders teilNew = new tblOrders(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblOrders && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive && !fx.PropertyName.Contains("repGuid") && !fx.PropertyName.Contains("isActive"))
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            tblTarifeTeilnehmer teilT2 = dbLookUp.getTarifeTeilnehmerByRepID(teilO.TarifReference.repGuid, sesToSaveTo);
            teilNew.TarifReference = teilT2;

            // If the field copy carried over the source Id, the copy gets a new one from
            // HelperClassStreamHelper.getGuid, so the copy and its source do not share an Id.
            if (teilNew.Id == teilO.Id)
                teilNew.Id = Guid.Parse(HelperClassStreamHelper.getGuid());

            teilNew.Save();

            return teilNew;
        }

        /// <summary>
        /// Appends one line, doing followed by a space and time, to k3OrdersFailures.txt on the
        /// current user's desktop. File.AppendAllText creates the file when it does not exist yet.
        /// </summary>
        static void writeLoadingItems(String time, String doing)
        {
            String x2 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string mess1 = string.Format("{0}\\{1}", x2, "k3OrdersFailures.txt");
            System.IO.File.AppendAllText(mess1, (doing + " " + time + "\r\n"));            
        }
       
        /// <summary>
        /// Upserts an order matched by Id and returns it, or null on a null source or any
        /// exception. Members containing repGuid or isActive in their name are not copied. A tariff
        /// row missing in the target is fetched from the source by repGuid and written first. If it
        /// is still missing, the order Id is logged through writeLoadingItems and the order is
        /// saved with a null TarifReference.
        /// </summary>
        public static tblOrders tblOrdersWriteNew(tblOrders teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            try
            {
                if (teilO == null)
                    return null;

                tblOrders teilNew = sesToSaveTo.FindObject<tblOrders>(new DevExpress.Data.Filtering.BinaryOperator("Id", teilO.Id));

                if (teilNew == null)
                    teilNew = new tblOrders(sesToSaveTo);

                foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblOrders && (x.isKey == false || (x.isKey && x.isGuidKey))))
                {
                    if (fx.isPrimitive && !fx.PropertyName.Contains("repGuid") && !fx.PropertyName.Contains("isActive"))
                        teilNew[fx.PropertyName] = teilO[fx.PropertyName];
                }
                tblTarifeTeilnehmer teilT2 = dbLookUp.getTarifeTeilnehmerByRepID(teilO.TarifReference.repGuid, sesToSaveTo);

                if (teilT2 == null)
                {
                    var hh = dbLookUp.getTarifeTeilnehmerByRepID(teilO.TarifReference.repGuid, sesToReadFrom);

                    if (hh != null) {
                        // The return value is ignored; success is checked by repeating the target
                        // lookup on the next line.
                        tblTarifeTeilnehmerWriteNew(hh, sesToSaveTo, sesToReadFrom, true);
                        teilT2 = dbLookUp.getTarifeTeilnehmerByRepID(teilO.TarifReference.repGuid, sesToSaveTo);
                    }
                }

                if(teilT2 == null)
                {
                    // The time is formatted with hh, which in .NET is the 12-hour hour, followed
                    // by minutes.
                    writeLoadingItems(DateTime.Now.ToString("dd.MM.yyyy hh:mm"), teilO.Id.ToString());
                }

                teilNew.TarifReference = teilT2;
                teilNew.Save();

                return teilNew;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Upserts a tblProducts row matched by ID, skipping members whose names contain repGuid or
        /// isActive, the same filter as for orders.
        /// </summary>
        public static void tblProductsWriteNew(tblProducts teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblProducts teilNew = sesToSaveTo.FindObject<tblProducts>(new DevExpress.Data.Filtering.BinaryOperator("ID", teilO.ID));

            if (teilNew == null)
                teilNew = new tblProducts(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblProducts && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive && !fx.PropertyName.Contains("repGuid") && !fx.PropertyName.Contains("isActive"))
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();
        }

        
        /// <summary>
        /// Upserts a tblPublicEnums row matched by ID, with every primitive member listed for it
        /// copied.
        /// </summary>
        public static void tblPublicEnumsWriteNew(tblPublicEnums teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblPublicEnums teilNew = sesToSaveTo.FindObject<tblPublicEnums>(new DevExpress.Data.Filtering.BinaryOperator("ID", teilO.ID));


            if (teilNew == null)
                teilNew = new tblPublicEnums(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblPublicEnums && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive )
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a ChannelSets row matched by repGuid, with primitive members only.
        /// </summary>
        public static void tChannelSetsWriteNew(ChannelSets teilO,Session sesToSaveTo,Session sesToReadFrom,bool newEntry)
        {
            if (teilO == null)
                return;

            ChannelSets teilNew = sesToSaveTo.FindObject<ChannelSets>(new DevExpress.Data.Filtering.BinaryOperator("repGuid", teilO.repGuid));


            if (teilNew == null)
                teilNew = new ChannelSets(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblChannelSets && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive )
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a tblNotizen row matched by repGuid, with primitive members only.
        /// </summary>
        public static void tblNotizenWriteNew(tblNotizen teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblNotizen teilNew = sesToSaveTo.FindObject<tblNotizen>(new DevExpress.Data.Filtering.BinaryOperator("repGuid", teilO.repGuid));

            if (teilNew == null)
                teilNew = new tblNotizen(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblNotizen && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a tblGlobalWaitingList row matched by repGuid, with primitive members only.
        /// </summary>
        public static void tblGlobaleWaitingListWriteNew(tblGlobalWaitingList teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            tblGlobalWaitingList teilNew = sesToSaveTo.FindObject<tblGlobalWaitingList>(new DevExpress.Data.Filtering.BinaryOperator("repGuid", teilO.repGuid));
            
            if (teilNew == null)
                teilNew = new tblGlobalWaitingList(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblGlobalWaitingList && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a Personalakte row matched by ID. AssignedTo is remapped by repGuid.
        /// ZuStellenausschreibung is matched by its Id in the target, so that Stellenausschreibung
        /// has to exist there with the same Id. Each link is changed only when the source has one.
        /// </summary>
        public static void tblPersonalakteWriteNew(Personalakte teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;


            Personalakte teilNew = sesToSaveTo.FindObject<Personalakte>(new DevExpress.Data.Filtering.BinaryOperator("ID", teilO.ID));


            if (teilNew == null)
                teilNew = new Personalakte(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblPersonalakte && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            if (teilO.AssignedTo != null)
            {
                tblTeilnehmer teilM = dbLookUp.getTeilnehmerByRepID(teilO.AssignedTo.repGuid, sesToSaveTo);
                teilNew.AssignedTo = teilM;
            }
            if (teilO.ZuStellenausschreibung != null)
            {
                var teilS = sesToSaveTo.FindObject<Stellenausschreibung>(new DevExpress.Data.Filtering.BinaryOperator("Id", teilO.ZuStellenausschreibung.Id));
                teilNew.ZuStellenausschreibung = teilS;
            }
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a personalAkteDetails row matched by ID and links it to the Personalakte with
        /// the same ID as the source's parent. tblPersonalakteWriteNew therefore has to run first,
        /// and PersonalakteDetails has to be non-null on the source.
        /// </summary>
        public static void tblPersonalakteDetailsWriteNew(personalAkteDetails teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            personalAkteDetails teilNew = sesToSaveTo.FindObject<personalAkteDetails>(new DevExpress.Data.Filtering.BinaryOperator("ID", teilO.ID));


            if (teilNew == null)
                teilNew = new personalAkteDetails(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblPersonalakteDetails && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            Personalakte teilK = sesToSaveTo.FindObject<Personalakte>(new DevExpress.Data.Filtering.BinaryOperator("ID", teilO.PersonalakteDetails.ID));
            teilNew.PersonalakteDetails = teilK;
            teilNew.Save();
        }

        /// <summary>
        /// Upserts a personalAkteDokumente row matched by centralStorageID and links it to the
        /// Personalakte with the same ID as the source's parent, which has to be non-null and
        /// already written.
        /// </summary>
        public static void tblPersonalakteDokumenteWriteNew(personalAkteDokumente teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            personalAkteDokumente teilNew = sesToSaveTo.FindObject<personalAkteDokumente>(new DevExpress.Data.Filtering.BinaryOperator("centralStorageID", teilO.centralStorageID));


            if (teilNew == null)
                teilNew = new personalAkteDokumente(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblPersonalakteDokumente && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            Personalakte teilK = sesToSaveTo.FindObject<Personalakte>(new DevExpress.Data.Filtering.BinaryOperator("ID", teilO.PersonalAkteDokumente.ID));
            teilNew.PersonalAkteDokumente = teilK;
            teilNew.Save();
        }

        /// <summary>
        /// Upserts an AgendaEditorKurspool row matched by ID and relinks PoolReference to the
        /// tblKursPool row with the same repGuid. The source reference has to be non-null, and the
        /// pool entry has to have been written first.
        /// </summary>
        public static void tblAgendaEditorKursPoolWriteNew(AgendaEditorKurspool teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            AgendaEditorKurspool teilNew = sesToSaveTo.FindObject<AgendaEditorKurspool>(new DevExpress.Data.Filtering.BinaryOperator("ID", teilO.ID));


            if (teilNew == null)
                teilNew = new AgendaEditorKurspool(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblAgendaEditorKurspool && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            tblKursPool teilK = sesToSaveTo.FindObject<tblKursPool>(new DevExpress.Data.Filtering.BinaryOperator("repGuid", teilO.PoolReference.repGuid));
            teilNew.PoolReference = teilK;
            teilNew.Save();
        }

        /// <summary>
        /// Upserts an AgendaEditorKursTimeline row matched by ID and relinks TimelineReference to
        /// the tblKursTimeline row with the same repGuid. That course date has to be in the target
        /// already, and TimelineReference on the source has to be non-null.
        /// </summary>
        public static void tblAgendaEditorKursTimelineNew(AgendaEditorKursTimeline teilO, Session sesToSaveTo, Session sesToReadFrom, bool newEntry)
        {
            if (teilO == null)
                return;

            AgendaEditorKursTimeline teilNew = sesToSaveTo.FindObject<AgendaEditorKursTimeline>(new DevExpress.Data.Filtering.BinaryOperator("ID", teilO.ID));


            if (teilNew == null)
                teilNew = new AgendaEditorKursTimeline(sesToSaveTo);

            foreach (fieldListXPOClasses fx in centralTempDataStore.fieldsList.Where(x => x.ClassName == replikationsStatus.propClass.tblAgendaEditorKursTimeline && (x.isKey == false || (x.isKey && x.isGuidKey))))
            {
                if (fx.isPrimitive)
                    teilNew[fx.PropertyName] = teilO[fx.PropertyName];
            }
            tblKursTimeline teilK = sesToSaveTo.FindObject<tblKursTimeline>(new DevExpress.Data.Filtering.BinaryOperator("repGuid", teilO.TimelineReference.repGuid));
            teilNew.TimelineReference = teilK;
            teilNew.Save();
        }
    }
}
