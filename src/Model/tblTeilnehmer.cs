/*
 * Maps one contact of any role, marked by flags such as Participant, Payer or CourseLeader. It
 * holds names, organisation data, web login fields, links to other contacts, and long text columns
 * with serialized settings. XPO associations attach addresses, contact details, bank accounts,
 * contracts, course dates, documents and course types. The display and lookup members recompute on
 * every read: names from the name fields, the age from Birthday, and e-mail and phone from contact
 * details sorted by Reihenfolge. SetContactDetailsOrderFromConfig rewrites that sort order from
 * the global configuration, and the get/set methods convert the text columns with XmlText.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A contact: participant, course leader, company, payer or organiser.
    /// </summary>
    public class tblTeilnehmer : XPCustomObject
    {
        /// <summary>
        /// The key with which web authentication codes are encrypted and read back.
        /// </summary>
        public const string cryptPWD = "K3DBALHelper-WebAuthCode";

        /// <summary>
        /// Converts between the languagesInformation column and a ParticipantsLanguages object for
        /// getLanguages and setINITLanguage.
        /// </summary>
        private readonly XmlText<ParticipantsLanguages> languages = new XmlText<ParticipantsLanguages>();

        public tblTeilnehmer(Session session) : base(session) { }
        public tblTeilnehmer() : base() { }

        [Key(true)]
        public int TNID { get; set; }
        public string Anrede { get; set; }
        public string BriefAnrede { get; set; }
        public string Titels { get; set; }
        public string TitelsBehindTheName { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string birthName { get; set; }
        public string Gender { get; set; }
        /// <summary>
        /// AktuellesAlter treats DateTime.MinValue as no birthday and returns 0.
        /// </summary>
        public DateTime Birthday { get; set; }
        public string OrganisationName { get; set; }
        public string FirmenzusatzText { get; set; }
        public string ZusatzID { get; set; }
        public DateTime createDate { get; set; }
        public string Creator { get; set; }
        public bool Participant { get; set; }
        public bool Payer { get; set; }
        public bool Interested { get; set; }
        public bool CourseLeader { get; set; }
        public bool Assistent { get; set; }
        public bool internerMitarbeiter { get; set; }
        public bool isVeranstalter { get; set; }
        public bool isKrankenkasse { get; set; }
        public bool isFirmenEintrag { get; set; }
        public bool IsMystified { get; set; }
        public bool imWebAktiv { get; set; }
        public bool isVisibleOnWebSelection { get; set; }
        public bool Multiplikator { get; set; }
        public string MultiplikatorBeschreibung { get; set; }
        public string NewsletterEintraege { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string NotizSonstiges { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string NotizExtension { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Qualifikationen { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string QualifikationenZusatz { get; set; }
        /// <summary>
        /// Raw image bytes; PassbildByte returns this same array, not a copy.
        /// </summary>
        public byte[] Passbild { get; set; }
        public string Versichertennummer { get; set; }
        public DateTime VersicherungGueltigBis { get; set; }
        public tblTeilnehmer KrankenkassenAdresse { get; set; }
        public tblTeilnehmer AnsprechpartnerFirma { get; set; }
        public tblTeilnehmer ParentInOrganisation { get; set; }
        public tblTeilnehmer CompanyGrouping { get; set; }
        [Association("Projects-AttachedTeilnehmerForProjectReference")]
        public Projects ProjectReference { get; set; }
        public int Reference { get; set; }
        public string ReferenceRepGuid { get; set; }
        /// <summary>
        /// GroupIndexRepGuid holds the repGuid of another contact, which GetSuperiorOrParent falls
        /// back to.
        /// </summary>
        public int GroupIndex { get; set; }
        public string GroupIndexRepGuid { get; set; }
        public string RelationToParent { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string extendedRelationshipMapping { get; set; }
        public string UserName { get; set; }
        public string Pwd { get; set; }
        public string SNUsername { get; set; }
        public string AuthMethod { get; set; }
        public string tempguidpwd { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string webSiteConnectionForDifferentOrganisations { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string SelectedNaceValues { get; set; }
        public string SEPAMandatsReferenz { get; set; }
        public languageChoise.languages CustomerLanguage { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string languagesInformation { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string CourseUnitCounters { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string PaymentMethodStorage { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string RightsManagementStorage { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string AvailabilityPlanStorage { get; set; }
        public string repGuid { get; set; }

        [Association("tblTeilnehmer-TeilnehmerAdresse")]
        public XPCollection<tblAdresse> TeilnehmerAdresse => GetCollection<tblAdresse>(nameof(TeilnehmerAdresse));

        /// <summary>
        /// Contact detail rows; every lookup below goes through orderedContactDetails, which sorts
        /// them by Reihenfolge.
        /// </summary>
        [Association("tblTeilnehmer-TeilnehmerKontaktDetails")]
        public XPCollection<tblContactDetails> TeilnehmerKontaktDetails => GetCollection<tblContactDetails>(nameof(TeilnehmerKontaktDetails));

        [Association("tblTeilnehmer-TeilnehmerBank")]
        public XPCollection<tblKonto> TeilnehmerBank => GetCollection<tblKonto>(nameof(TeilnehmerBank));

        [Association("tblTeilnehmer-TarifeTeilnehmer")]
        public XPCollection<tblTarifeTeilnehmer> TarifeTeilnehmer => GetCollection<tblTarifeTeilnehmer>(nameof(TarifeTeilnehmer));

        [Association("tblTeilnehmer-KursTermineDesTeilnehmers")]
        public XPCollection<tblNMKurseTeilnehmer> KursTermineDesTeilnehmers => GetCollection<tblNMKurseTeilnehmer>(nameof(KursTermineDesTeilnehmers));

        [Association("tblTeilnehmer-TeilnehmerGeneratedDocuments")]
        public XPCollection<centralGeneratedDocuments> TeilnehmerGeneratedDocuments => GetCollection<centralGeneratedDocuments>(nameof(TeilnehmerGeneratedDocuments));

        [Association("tblTeilnehmer-AssociatedTeilnehmerToCourseTypes")]
        public XPCollection<tblNMKursPoolTeilnehmer> AssociatedTeilnehmerToCourseTypes => GetCollection<tblNMKursPoolTeilnehmer>(nameof(AssociatedTeilnehmerToCourseTypes));

        /// <summary>
        /// "Nachname, Vorname"; without a surname the organisation name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Without a surname the organisation name is used, otherwise the first name, which
                // may itself be null. For example, Muster and Eva give "Muster, Eva", and an
                // organisation "Sportverein" with no surname gives "Sportverein".
                if (string.IsNullOrEmpty(Nachname))
                    return string.IsNullOrEmpty(OrganisationName) ? Vorname : OrganisationName;
                return string.IsNullOrEmpty(Vorname) ? Nachname : Nachname + ", " + Vorname;
            }
        }

        /// <summary>
        /// Title, first name, surname and the titles behind the name, e.g. "Dr. Eva Muster MBA".
        /// </summary>
        public string DisplayNameFullTitels
        {
            get
            {
                // Blank or null parts are dropped, and the rest are trimmed and joined with single
                // spaces, so " Dr. ", "Eva", null and "MBA" give "Dr. Eva MBA". With no name parts
                // the organisation name is returned, which may be null.
                string name = string.Join(" ", new[] { Titels, Vorname, Nachname, TitelsBehindTheName }.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));
                return name.Length == 0 ? OrganisationName : name;
            }
        }

        /// <summary>
        /// The age in full years today; 0 without a birthday.
        /// </summary>
        public int AktuellesAlter
        {
            get
            {
                if (Birthday == DateTime.MinValue)
                    return 0;
                // Subtracts the years, then takes one off if this year's birthday is still ahead.
                // For someone born on 15 June and checked on 14 June of the year they turn 30,
                // today minus 30 years is 14 June of the birth year, the birthday lies after it,
                // and the result is 29. A 29 February birthday counts as reached on 1 March in
                // non-leap years.
                int age = DateTime.Today.Year - Birthday.Year;
                return Birthday.Date > DateTime.Today.AddYears(-age) ? age - 1 : age;
            }
        }

        public byte[] PassbildByte => Passbild;

        /// <summary>
        /// The first e-mail address among the contact details (kinds of
        /// globaleWerte.vergleichsListeEmails); empty without one.
        /// </summary>
        public string getEMail => orderedContactDetails.Where(x => globaleWerte.Instance().vergleichsListeEmails.Contains(x.methodName) && !string.IsNullOrEmpty(x.itemContent)).Select(x => x.itemContent).FirstOrDefault() ?? string.Empty;

        /// <summary>
        /// The kind name must match exactly, and the first entry of that kind is used even if its
        /// content is empty, whereas getEMail skips empty entries.
        /// </summary>
        public string getPhoneBusiness => GetKontaktMethodeValue("Telefon geschäftlich") ?? string.Empty;

        public string getPLZ => TeilnehmerAdresse.FirstOrDefault()?.PLZ;

        public string getCity => TeilnehmerAdresse.FirstOrDefault()?.Ort;

        /// <summary>
        /// The value of the first contact detail of the given kind, e.g. "eMail"; null without one.
        /// </summary>
        public string GetKontaktMethodeValue(string KontaktArt)
        {
            // Uses ordinal, case-sensitive comparison; when a kind has several entries, the lowest
            // Reihenfolge wins.
            return orderedContactDetails.Where(x => x.methodName == KontaktArt).Select(x => x.itemContent).FirstOrDefault();
        }

        /// <summary>
        /// Sorted again on each use; OrderBy is stable, so rows with equal Reihenfolge keep their
        /// collection order.
        /// </summary>
        private IEnumerable<tblContactDetails> orderedContactDetails => TeilnehmerKontaktDetails.OrderBy(x => x.Reihenfolge);

        /// <summary>
        /// Numbers the contact details in the order of the configured contact methods
        /// (globaleWerte.dsLegacy "Kontaktart"); other kinds follow in their present order.
        /// </summary>
        public void SetContactDetailsOrderFromConfig()
        {
            // Takes the first column of each Kontaktart row, in table order, as a kind name; the
            // dataset must contain that table, because the indexer returns null for a missing
            // name.
            List<string> config = globaleWerte.Instance().dsLegacy.Tables["Kontaktart"].Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
            // Kinds missing from the list sort last through int.MaxValue and keep their previous
            // order. For example, the list eMail, Telefon, Mobil with details Mobil (1), Fax (2),
            // eMail (3) gives eMail, Mobil, Fax.
            List<tblContactDetails> sorted = orderedContactDetails.OrderBy(x => config.IndexOf(x.methodName) < 0 ? int.MaxValue : config.IndexOf(x.methodName)).ToList();
            // Renumbers from 1 without gaps and saves only rows whose number changed, so an
            // already ordered list causes no writes.
            for (int i = 0; i < sorted.Count; i++)
            {
                if (sorted[i].Reihenfolge != i + 1)
                {
                    sorted[i].Reihenfolge = i + 1;
                    // Each row is saved on its own; in a UnitOfWork the writes reach the database
                    // only when it commits.
                    sorted[i].Save();
                }
            }
        }

        /// <summary>
        /// The superior in the organisation, else the head of the group (GroupIndexRepGuid); null
        /// without either.
        /// </summary>
        public tblTeilnehmer GetSuperiorOrParent()
        {
            // The direct superior wins even when GroupIndexRepGuid is also set.
            if (ParentInOrganisation != null)
                return ParentInOrganisation;
            if (string.IsNullOrEmpty(GroupIndexRepGuid))
                return null;
            // Finds the contact whose repGuid equals GroupIndexRepGuid; if that is this contact's
            // own repGuid, the contact itself is returned, and no match gives null.
            return Session.FindObject<tblTeilnehmer>(new BinaryOperator("repGuid", GroupIndexRepGuid));
        }

        /// <summary>
        /// The payment method the customer chose, kept in PaymentMethodStorage; null without one.
        /// </summary>
        public KursOrganizer.paymentItem CustomersChoosenPaymentMethod => string.IsNullOrWhiteSpace(PaymentMethodStorage) ? null : XmlText<KursOrganizer.paymentItem>.Read(PaymentMethodStorage);

        public ParticipantsLanguages getLanguages => languages.Get(languagesInformation);

        /// <summary>
        /// Replaces all stored language texts; getLanguages shows a change only after this call.
        /// </summary>
        public void setINITLanguage(ParticipantsLanguages value)
        {
            languagesInformation = languages.Set(value);
        }

        /// <summary>
        /// Deserializes on each call; the CourseUnitCounters column changes only when
        /// setCourseUnitCounters writes it back.
        /// </summary>
        public CourseUnitCounter getCourseUnitCounters()
        {
            return XmlText<CourseUnitCounter>.Read(CourseUnitCounters);
        }

        public void setCourseUnitCounters(CourseUnitCounter value)
        {
            CourseUnitCounters = XmlText<CourseUnitCounter>.Write(value);
        }

        /// <summary>
        /// Reads the string that is passed in, not the extendedRelationshipMapping column, so pass
        /// that column to get the stored relations.
        /// </summary>
        public extendedRelationsList getExtendedRelationships(string mapping)
        {
            return XmlText<extendedRelationsList>.Read(mapping);
        }

        /// <summary>
        /// What the contact may do on the web portal (RightsManagementStorage); no rights without
        /// an entry.
        /// </summary>
        public RightsManagement getRightsManagement()
        {
            return XmlText<RightsManagement>.Read(RightsManagementStorage);
        }

        /// <summary>
        /// The course leader's availability plan (AvailabilityPlanStorage); empty without one.
        /// </summary>
        public AvailabilityPlan getAvailabilityPlan()
        {
            return XmlText<AvailabilityPlan>.Read(AvailabilityPlanStorage);
        }
    }
}
