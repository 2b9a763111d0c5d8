/*
 * Holds the program's settings as one object of plain properties, nested enums and two small list
 * entry classes. The static Instance reads the PropertiesClass of K3.classes.publicProperties each
 * time it is accessed, so code always sees the object currently held there. Many enums give
 * several names the same number, so a comparison treats those spellings as one choice. An enum
 * property that nothing sets holds its enum's zero member. Text settings start as empty strings
 * and lists as empty lists, so a new object has no null text or list.
 */
using System.Collections.Generic;
using System.Linq;
using K3Daten;

namespace KursOrganizer
{
    /// <summary>
    /// The settings of the program, stored as XML by K3.classes.publicProperties. Enum names
    /// that the program spells in several ways are one value.
    /// </summary>
    public class CProperties
    {
        /// <summary>
        /// nein is 0, and _true and ja share 1. AFFIRMATIVE and Wahr count on from there as 2 and
        /// 3, since an unassigned member takes the number after the one before it. A check against
        /// ja is therefore true only for _true and ja.
        /// TarifBuchungBuchungsmaskeAnzeigeLetzterPreis, nutzeAlternativesESRErzeugungsverfahren
        /// and the long address setting that use it start as nein.
        /// </summary>
        public enum boolVal { nein, _true, ja = _true, AFFIRMATIVE, Wahr }

        public enum ESRQRReferenzQuellenText { Bereichsnummer, DisplayedKursName }

        public enum gutschriftsnummernvergabe { StarteManuell, gemeinsamerNummernkreis }

        public enum imapAuthService { NormalBasicUserPassword, Regular }

        /// <summary>
        /// Whether the customer number on payments is the TNID or the master data number (ZusatzID).
        /// </summary>
        public enum Kundennummersetzen { Teilnehmernummer, _ZusatzID, Stammdatennummer = _ZusatzID, ZusatzfeldKunde = _ZusatzID, Zusatznummer = _ZusatzID }

        public enum kursbuchungStatusAenderung { deaktiviert, aktiviert }

        public enum kursbuchungTerminBuchungBeiSpaetEinstieg { ausgewaehlteTermineWirdStattfindenBuchen, erstenTerminBuchen }

        public enum KursOrtanzeige { komplett, DisplayName }

        public enum kursPreisAnpassungBeiSpaeteinstieg { KeinePreisAnpassung, PreisAnpassen, immerKomplettenBetragBerechnen }

        public enum kurstitelAnzeigenQuelle { ausKursStandard, ausKursSpezifikum }

        /// <summary>
        /// nein is 0 and every other name is 1, so Ja, _JA and MandantNutztMehrereKontenDirekt
        /// compare equal to ja. An unset BWLErlaubeMehrereFirmenKonten reads as nein.
        /// </summary>
        public enum mehrereKonten { nein, ja, Ja = ja, _JA = ja, MandantNutztMehrereKontenDirekt = ja }

        /// <summary>
        /// As in mehrereKonten, Ja and mandantNutztMehrereVeranstalterAdressen share ja's number 1.
        /// </summary>
        public enum mehrerVeranstalterAdressen { nein, ja, Ja = ja, mandantNutztMehrereVeranstalterAdressen = ja }

        public enum nutzeEWVSchnittstelle { keine, ewvErstellenNachEndkunden }

        /// <summary>
        /// nutzeKonto is ja under another name; both are 1.
        /// </summary>
        public enum nutzeVeranstalterKonto { nein, ja, nutzeKonto = ja }

        /// <summary>
        /// Flat-rate taxation (every positive VAT rate becomes the flat rate).
        /// </summary>
        public enum pauschalVersteuerung { nein, ja, Ja = ja, _JA = ja, nutzepauschalisierung = ja, sig = ja }

        public enum rechnungsnummernErzeugungsMechanismus { globaleFortzählung, jährlicheFortzählung }

        public enum RechnungsnummerPlusText { nein, ja }

        public enum Rechnungsstellungsmodus { Rechnung, Keine_Rechnung }

        public enum sepaMandatsdatumErzeugung { mitVertragsabschluss, bestaetigteKontoBuchung }

        public enum sepaMandatsIDErmittlung { _anhand_Teilnehmer_ID_generieren, _je_einzelnem_Tarif_auf_TarifID_generieren }

        /// <summary>
        /// An unset RaumSortierungInDerKursplanung holds ROOM_SORT_NAME_ALLIGATOR, the zero member.
        /// </summary>
        public enum sortierungRaeume { ROOM_SORT_NAME_ALLIGATOR, ROOM_SORT_STANDORT, ROOM_SORT_SORTIERUNG, ROOM_SORT_ORT }

        public enum spezialRabatte { WieKursOrganizer, Fix, Agressiv }

        public enum tarifBuchungsDetailsOptionsAuswahl { keineVorausgewaehlt, alleVorausgewaehlt }

        public enum TeilnehmerlistenMitStornosAnzeigen { nichtAnzeigen, anzeigen }

        public enum Teilnehmerlistensortierung { nachName, nachZeitpunktderAnmeldung, nachZeitpunktderAnmeldungMitWarteliste }

        /// <summary>
        /// Extra costs of a payment in instalments: all on the first instalment, or divided over
        /// all of them.
        /// </summary>
        public enum teilZahlungsRegelExtrakosten
        {
            /// <summary>
            /// This member and the three names set to it are all 0, so they select the same rule
            /// whatever their wording says. 0 is also what an unset
            /// RegelZurVerteilungDerExtrakostenBeiTeilzahlung holds.
            /// </summary>
            extraKostenNurBeiErsterZahlung,
            _auf_Zahlungstranchen_verteilen = extraKostenNurBeiErsterZahlung,
            Gesamtbetrag = extraKostenNurBeiErsterZahlung,
            gleichMaessigAufAlleMonatsbetraegeVerteilen = extraKostenNurBeiErsterZahlung,
            /// <summary>
            /// Takes 1 by counting on from the 0 of the name above, and the three names after it
            /// are set to it, so these four are one value. Enum.ToString on a value shared by
            /// several names may return any of them, so comparing values keeps the aliases equal
            /// where comparing names would not.
            /// </summary>
            extraKostenAufAlleZahlungenAufteilen,
            _auf_alle_Zahlungstranchen = extraKostenAufAlleZahlungenAufteilen,
            Einzelposition = extraKostenAufAlleZahlungenAufteilen,
            aufteilenDerPosten = extraKostenAufAlleZahlungenAufteilen
        }

        /// <summary>
        /// Invoice numbers of a payment in instalments: one for all instalments, or a new one for
        /// each.
        /// </summary>
        public enum teilzahlungsRegelRechnungsnummerErzeugung
        {
            /// <summary>
            /// The four names here are all 0, so an unset RegelZurTeilzahlungsErzeugung falls on
            /// this rule.
            /// </summary>
            _keine_neue_Rechnung,
            SingleBuchung = _keine_neue_Rechnung,
            rechnungNeuenGrupierungsspeicher = _keine_neue_Rechnung,
            nachRechnungsstellung = _keine_neue_Rechnung,
            /// <summary>
            /// Counts on from the 0 above to 1, and the next three names share it. For example,
            /// VerteilungNachZahlungseingang == sofortBeiBuchung is true.
            /// </summary>
            _neue_Rechnungserzeugung_pro_Zahlungssatz,
            VerteilungNachZahlungseingang = _neue_Rechnungserzeugung_pro_Zahlungssatz,
            teilzahlungNeuenGrupierungsspeicher = _neue_Rechnungserzeugung_pro_Zahlungssatz,
            sofortBeiBuchung = _neue_Rechnungserzeugung_pro_Zahlungssatz
        }

        public enum wartelistenOptionAnzeigeGlobaleWarteliste { ohnefachspezifischerWarteliste, nureLocationWarteliste, nurStandortspezifischeWarteliste }

        public enum webPreisAnzeigeBeiEinzelStundenKalkulation { einzelstunde, anzahlEinheiten }

        /// <summary>
        /// The part of the invoice number of one organiser (tblTeilnehmer.TNID).
        /// </summary>
        public class VeranstalterPraefix
        {
            /// <summary>
            /// The organiser's TNID, which a lookup in
            /// PraefixRechnungsnummerGeneratorVeranstalterKontext matches to find that organiser's
            /// number part.
            /// </summary>
            public int VeranstalterID { get; set; }
            public int RechnungsPraeOderMiddleFix { get; set; }
        }

        /// <summary>
        /// The web price labels of one language (languageChoise.languages name).
        /// </summary>
        public class WebBeschriftung
        {
            /// <summary>
            /// WebBeschriftungNormalPreis and WebBeschriftungReduzierterPreis compare this with ==
            /// against the asked name. It must therefore match exactly, case included: "de" and
            /// "DE" are different entries, as they are different names in languageChoise.languages.
            /// </summary>
            public string Sprache { get; set; }
            public string NormalPreis { get; set; }
            public string ReduzierterPreis { get; set; }
        }

        /// <summary>
        /// The loaded settings.
        /// </summary>
        public static CProperties Instance => K3.classes.publicProperties.Instance().PropertiesClass;

        /// <summary>
        /// Starts as Waehrung._Franken in a new object instead of the enum's default value.
        /// </summary>
        public Waehrung AbrechnungInWaehrung { get; set; } = Waehrung._Franken;
        public int AnmeldeschlussBerechnungInTagen { get; set; }
        public int BankeinzugEinmalzahlungTageImVorraus { get; set; }
        /// <summary>
        /// Like every text setting here, this starts as an empty string, so a new object returns ""
        /// for it and not null.
        /// </summary>
        public string BeschreibungUeberschreibmodusFuerRabattkartenTyp { get; set; } = string.Empty;
        public spezialRabatte BuchungNutzeSpezialRabatte { get; set; }
        public mehrereKonten BWLErlaubeMehrereFirmenKonten { get; set; }
        public mehrerVeranstalterAdressen BWLMandantenVeranstalterAdressen { get; set; }
        public nutzeVeranstalterKonto BWLNutzeVeranstalterKontoAusAdressbuch { get; set; }
        public bool clearAllDiscountItemsOnEachBookingEvent { get; set; }
        /// <summary>
        /// List settings start as empty lists, so they can be enumerated and added to on a new
        /// object without a null check.
        /// </summary>
        public List<contactInformationPriceMapper> ContactMethodsToPriceSelector { get; set; } = new List<contactInformationPriceMapper>();
        public string DerTextVorRechnungsnummer { get; set; } = string.Empty;
        public string E_RechnungsIndikatorKontaktDetails { get; set; } = string.Empty;
        public List<string> EMailAdressenPriorisierung { get; set; } = new List<string>();
        public bool ErlaubeNULLRechnungen { get; set; }
        public string ESRAlternativeKontoNummer { get; set; } = string.Empty;
        public string ESREigeneKontoNummerReferenzzeile { get; set; } = string.Empty;
        public string ESRKonstante { get; set; } = string.Empty;
        public ESRQRReferenzQuellenText ESRQRTextAufRechnungQuelle { get; set; }
        public bool FaelligkeitSofort { get; set; }
        public string GoogleTranslateAPIKey { get; set; } = string.Empty;
        /// <summary>
        /// The only text setting with a non-empty start value. GoogleTranslateAPIKey next to it
        /// starts empty.
        /// </summary>
        public string GoogleTranslateBasisAdresse { get; set; } = "https://translation.googleapis.com/language/translate/";
        public string GuidInternalCourses { get; set; } = string.Empty;
        public bool HasMoodleContentMode { get; set; }
        public bool HasVideoContentMode { get; set; }
        public imapAuthService IMAPAuthMethod { get; set; }
        public string IMAPServer { get; set; } = string.Empty;
        public string IMAPUserName { get; set; } = string.Empty;
        public string IMAPUserPassword { get; set; } = string.Empty;
        public string KontonummerDesUnternehmens { get; set; } = string.Empty;
        public kursPreisAnpassungBeiSpaeteinstieg kursbuchungPreisAnpassungSpaeteinstieg { get; set; }
        public kursbuchungTerminBuchungBeiSpaetEinstieg KursBuchungsOptionSpaeteinstiegTermineBelegen { get; set; }
        public kursbuchungStatusAenderung KursBuchungStatusAenderungBeiWirdStattfinden { get; set; }
        public bool KurseinheitenZählerDarfNichtNegativWerden { get; set; }
        public KursOrtanzeige KursplanungAnzeigeDerLocation { get; set; }
        public string NameDesKunden { get; set; } = string.Empty;
        public boolVal nutzeAlternativesESRErzeugungsverfahren { get; set; }
        public bool nutzeCourseUnitCounterOnBookingForm { get; set; }
        public bool NutzeErweiterteEmailAuswahlBeiVersand { get; set; }
        public bool NutzeErweiterteRechnungsnummerGenerierung { get; set; }
        public bool nutzeESR { get; set; }
        public nutzeEWVSchnittstelle NutzeEWVSchnittstelle { get; set; }
        public bool nutzeGutschriftsgewährungAufVerrechnungsstunden { get; set; }
        public bool NutzeIMAPeMailAbholungBeiProgrammstart { get; set; }
        /// <summary>
        /// Holds a pauschalVersteuerung value. Every name other than nein shares ja's number, so
        /// any of those spellings turns the flat-rate calculation on, while an unset value is nein.
        /// </summary>
        public pauschalVersteuerung NutzePauschaleVersteuerungsberechnung { get; set; }
        public bool nutzeUeberschreibModusBeiKursleiterTerminierungen { get; set; }
        public kurstitelAnzeigenQuelle nutzeUeberschreibmodusFuerKurstitelImWeb { get; set; }
        public bool NutzeUeberschreibmodusFuerRabattkartenTyp { get; set; }
        public bool nutzeWertguthabenMechanismus { get; set; }
        /// <summary>
        /// A single number part for the whole client.
        /// PraefixRechnungsnummerGeneratorVeranstalterKontext below pairs organisers with their own
        /// number parts.
        /// </summary>
        public int PraefixRechnungsnummerGenerator { get; set; }
        public List<VeranstalterPraefix> PraefixRechnungsnummerGeneratorVeranstalterKontext { get; set; } = new List<VeranstalterPraefix>();
        public bool PreisKorrekturBeiWebveröffentlichungEinbinden { get; set; }
        public sortierungRaeume RaumSortierungInDerKursplanung { get; set; }
        public Rechnungsstellungsmodus Rechnungsmodus { get; set; }
        public rechnungsnummernErzeugungsMechanismus RechnungsNummerMechanismus { get; set; }
        /// <summary>
        /// Both instalment rules start at their zero value: no new invoice per instalment, and
        /// extra costs only on the first payment.
        /// </summary>
        public teilzahlungsRegelRechnungsnummerErzeugung RegelZurTeilzahlungsErzeugung { get; set; }
        public teilZahlungsRegelExtrakosten RegelZurVerteilungDerExtrakostenBeiTeilzahlung { get; set; }
        public string SchluesselwortFuerKundensperrung { get; set; } = string.Empty;
        public sepaMandatsdatumErzeugung SEPAMandatsdatumErzeugung { get; set; }
        public sepaMandatsIDErmittlung SEPAMandatsIDErmittlung { get; set; }
        /// <summary>
        /// An unset value is Teilnehmernummer (0). Stammdatennummer, ZusatzfeldKunde and
        /// Zusatznummer are all 1, like _ZusatzID.
        /// </summary>
        public Kundennummersetzen SetzenDerKundennummer { get; set; }
        public boolVal TarifBuchungBuchungsmaskeAnzeigeLetzterPreis { get; set; }
        public tarifBuchungsDetailsOptionsAuswahl TarifBuchungBuchungsmaskeExtraKostenVorauswahl { get; set; }
        public int TarifIDWertguthabenMechanismus { get; set; }
        public TeilnehmerlistenMitStornosAnzeigen TeilnehmerlistenBuchungsmaskeMitStornosAnzeigen { get; set; }
        public wartelistenOptionAnzeigeGlobaleWarteliste TeilnehmerlistenMitGlobalenWartelistenEintraegenAnzeigen { get; set; }
        /// <summary>
        /// Starts as nachName, the zero member.
        /// </summary>
        public Teilnehmerlistensortierung TeilnehmerListenSortierung { get; set; }
        public string textFuerTerminDarstellungBeiUnscheduledCoursesInWebshop { get; set; } = string.Empty;
        public RechnungsnummerPlusText TextVorRechnungsnummer { get; set; }
        public boolVal UnvollständigeAdressdatenBeiWebanmeldungenUndVorliegendenDoublettenMitPlatzhalternErsetzen { get; set; }
        public bool UseAbonnementsInWeb { get; set; }
        public bool useEmailValidationCheckOnStartup { get; set; }
        public bool useUnscheduledCoursesInWebshop { get; set; }
        /// <summary>
        /// Starts as StarteManuell, the zero member of gutschriftsnummernvergabe.
        /// </summary>
        public gutschriftsnummernvergabe VergabeDerNummernKreiseGutschriftenUndPersonalAbrechnung { get; set; }
        public bool verlängerungsfähigeKurseAlsDauerangebotDarstellen { get; set; }
        public string VorgesetztenDefinitionBeziehungseigenschaften { get; set; } = string.Empty;
        public List<WebBeschriftung> WebBeschriftungen { get; set; } = new List<WebBeschriftung>();
        public string WebContentValidierungsBasisAdresse { get; set; } = string.Empty;
        public webPreisAnzeigeBeiEinzelStundenKalkulation WebPreisAnzeigeBeiEinzelStundenPreis { get; set; }
        public bool zeigeNurKursleiterDesErstenKursTerminsImWeb { get; set; }

        /// <summary>
        /// The label of the normal price in the language, or null when none is set.
        /// </summary>
        public string WebBeschriftungNormalPreis(string sprache)
        {
            // FirstOrDefault takes the first entry whose Sprache equals sprache, so with two "de"
            // entries only the first is read. The ?. gives null when no entry matches, and an
            // entry whose NormalPreis is null also gives null. For example, with entries "de" and
            // "en", asking for "fr" returns null.
            return WebBeschriftungen.FirstOrDefault(x => x.Sprache == sprache)?.NormalPreis;
        }

        /// <summary>
        /// The label of the reduced price in the language, or null when none is set.
        /// </summary>
        public string WebBeschriftungReduzierterPreis(string sprache)
        {
            // Uses the same lookup as WebBeschriftungNormalPreis, so both labels of a language
            // come from the same entry, the first with that Sprache.
            return WebBeschriftungen.FirstOrDefault(x => x.Sprache == sprache)?.ReduzierterPreis;
        }
    }
}
