/*
 * Holds the program's German user messages as public static fields: progress texts, validation
 * errors and yes/no questions. The fields are not readonly, so any code can reassign a text at run
 * time, and every later reader then gets the new value. Texts containing {0}, {1} or {2} are
 * composite format strings. Their arguments fill the slots by number, not by the order the slots
 * appear in the sentence. If such a text is passed to string.Format, a literal brace added to it
 * must be doubled, and a slot without an argument throws FormatException.
 */
namespace K3Daten
{
    /// <summary>
    /// The message texts of the program.
    /// </summary>
    public static class TranslationStrings
    {
        /// <summary>
        /// Like every text ending in "...", this one words a step in progress rather than a result.
        /// </summary>
        public static string TLS_Abrechnungsdaten = "Abrechnungsdaten werden geladen ...";
        public static string TLS_Abrechnungsdatenaufbereitet = "Abrechnungsdaten werden aufbereitet ...";
        public static string TLS_Adresseeventuellunvollstaendig = "Die Adresse ist eventuell unvollständig. Bitte prüfen Sie die Adressdaten.";
        public static string TLS_AnzahlZahlungsterminepruefen = "Bitte prüfen Sie die Anzahl der Zahlungstermine.";
        public static string TLS_Auslastungsliste = "Auslastungsliste wird erstellt ...";
        public static string TLS_Auswahltreffen = "Bitte wählen Sie einen Teilnehmer und einen Kurs aus.";
        /// <summary>
        /// {0} takes the dates already planned. The sentence ends in a question, so it needs a
        /// yes/no answer, where yes books the remaining dates.
        /// </summary>
        public static string TLS_Dennochbuchen = "An folgenden Terminen ist die Person bereits eingeplant: {0} Sollen die übrigen Termine dennoch gebucht werden?";
        public static string TLS_DoppelteEintraegeunzulaessig = "Die Person ist bereits in diesen Kurs gebucht. Doppelte Einträge sind unzulässig.";
        /// <summary>
        /// {0} is the newly entered address and {1} the stored one, as "statt" (instead of) orders
        /// them; swapping the arguments reverses the question. The phone and mobile texts use the
        /// same order.
        /// </summary>
        public static string TLS_Emailgeaendert = "Die E-Mail-Adresse hat sich geändert: {0} statt {1}. Soll die neue Adresse übernommen werden?";
        public static string TLS_Emailkontrollieren = "Bitte kontrollieren Sie folgende E-Mail-Adressen:";
        public static string TLS_FehlerBIC = "Die BIC ist fehlerhaft.";
        public static string TLS_FehlerBLZ = "Die Bankleitzahl ist fehlerhaft.";
        public static string TLS_FehlerHausnummer = "Die Hausnummer fehlt.";
        public static string TLS_FehlerHausnummerueberarbeiten = "Die Hausnummer weicht ab. Bitte überarbeiten Sie die Adresse.";
        public static string TLS_FehlerIBAN = "Die IBAN ist fehlerhaft.";
        public static string TLS_FehlerKennzeichen = "Das Länderkennzeichen fehlt.";
        public static string TLS_FehlerKennzeichenueberarbeiten = "Das Länderkennzeichen weicht ab. Bitte überarbeiten Sie die Adresse.";
        public static string TLS_FehlerKontonummer = "Die Kontonummer ist fehlerhaft.";
        public static string TLS_FehlerOrt = "Der Ort fehlt.";
        public static string TLS_FehlerOrtueberarbeiten = "Der Ort weicht ab. Bitte überarbeiten Sie die Adresse.";
        public static string TLS_FehlerStrasse = "Die Strasse fehlt.";
        public static string TLS_FehlerStrasseueberarbeiten = "Die Strasse weicht ab. Bitte überarbeiten Sie die Adresse.";
        public static string TLS_Firmenkoennenichtgebuchtwerden = "Firmen können nicht in Kurse gebucht werden.";
        /// <summary>
        /// {0} is the number of courses found that are deleted in the program.
        /// </summary>
        public static string TLS_GeloeschteKursegefunden = "Es wurden {0} Kurse gefunden, die im Programm gelöscht sind.";
        public static string TLS_Geschaeftstelgeaendert = "Die geschäftliche Telefonnummer hat sich geändert: {0} statt {1}. Soll die neue Nummer übernommen werden?";
        public static string TLS_GUIDhinterlegen = "Bitte hinterlegen Sie zuerst eine GUID.";
        public static string TLS_Handynummergeaendert = "Die Handynummer hat sich geändert: {0} statt {1}. Soll die neue Nummer übernommen werden?";
        public static string TLS_IMAPDatenhinterlegen = "Bitte hinterlegen Sie zuerst die IMAP-Zugangsdaten in den Einstellungen.";
        public static string TLS_InitialesLadenbrauchtZeit = "Das erste Laden der Daten braucht etwas Zeit ...";
        public static string TLS_KannKursleiternichtloeschen = "Der letzte Kursleiter kann nicht entfernt werden.";
        /// <summary>
        /// {0} names whose tariff is used up. The question offers to void the tariff and charge the
        /// visit.
        /// </summary>
        public static string TLS_KeineweiterenBesuchezulaessig = "Mit diesem Besuch sind alle Einheiten des Tarifs von {0} verbraucht. Soll der Tarif entwertet und der Besuch verrechnet werden?";
        public static string TLS_Kontodatenpruefen = "Bitte überprüfen Sie die Kontodaten des Rechnungsempfängers.";
        public static string TLS_KundehatSperrvermerkt = "Der Kunde hat einen Sperrvermerk und kann nicht gebucht werden.";
        public static string TLS_Kursistbeendet = "Der Kurs ist bereits beendet.";
        /// <summary>
        /// Here the No answer does not cancel: it books the course leader only into future dates.
        /// </summary>
        public static string TLS_Kursleitereinbuchen = "Der Kurs ist ausgebucht. Soll der Kursleiter in alle Termine eingebucht werden (Nein: nur in künftige)?";
        /// <summary>
        /// {0} and {1} together name the course, in that order.
        /// </summary>
        public static string TLS_Kursloeschen = "Der Kurs {0} {1} ist im Programm gelöscht. Soll er auch im Web gelöscht werden?";
        public static string TLS_Kurswaehlen = "Bitte wählen Sie einen Kurs aus.";
        /// <summary>
        /// A dialog title, not a message.
        /// </summary>
        public static string TLS_MessageBoxTitleQ = "Frage";
        public static string TLS_PersonhinzubuchenFehler = "Die Person kann nicht hinzugebucht werden: Der Kurs ist ausgefallen oder abgesagt.";
        /// <summary>
        /// {0} takes the dates on which the person is not available.
        /// </summary>
        public static string TLS_PersonstehtnichtzurVerfuegung = "Die Person steht an folgenden Terminen nicht zur Verfügung: {0} Soll sie trotzdem eingeplant werden?";
        /// <summary>
        /// The arguments go in as course price, template price, course. {0} is the course's price,
        /// {1} the template's price and {2} the course, even though {2} appears before {1} in the
        /// sentence.
        /// </summary>
        public static string TLS_Preisanpassen = "Der Preis {0} des Kurses {2} weicht vom Preis der Kursvorlage {1} ab. Soll der Preis angepasst werden?";
        public static string TLS_Rabattkarteerstellen = "Soll eine Rabattkarte erstellt werden?";
        /// <summary>
        /// States the rule the ESR customer number breaks: digits only.
        /// </summary>
        public static string TLS_SpeichernESRCodesFehler = "Die ESR-Codes konnten nicht gespeichert werden. Die Kundennummer darf nur Ziffern enthalten.";
        public static string TLS_Tarifistentwertet = "Der Tarif von {0} ist entwertet.";
        public static string TLS_Telefongeaendert = "Die Telefonnummer hat sich geändert: {0} statt {1}. Soll die neue Nummer übernommen werden?";
        public static string TLS_TermineuebergebenFehler = "Es wurden keine Kurstermine übergeben.";
        public static string TLS_Terminewerdengeloescht = "Termine werden gelöscht ...";
        /// <summary>
        /// {0} identifies the date being created.
        /// </summary>
        public static string TLS_Terminwirderstellt = "Termin {0} wird erstellt ...";
        public static string TLS_UeberpruefengeloeschteKurse = "Gelöschte Kurse werden überprüft ...";
        /// <summary>
        /// {0} is the count done so far and {1} the total; for example, 3 and 10 give "(3 von 10)".
        /// </summary>
        public static string TLS_Webdatenwerdenuebertragen = "Webdaten werden übertragen ({0} von {1}) ...";
        public static string TLS_ZweiKurseimArbeitsspeicher = "Die gewählten Termine gehören nicht zum gewählten Kurs.";
    }
}
