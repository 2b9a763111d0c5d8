/*
 * A participant-list row holds a person's name fields, role flags, booking notes, invoice markers
 * and the booking's contract. Through IParticipantBookingRelation it resolves a person id for each
 * TeilnehmerArt from TNID and the contract. An id of 0 means no person. HasParticipantOfKind
 * builds on GetParticipantIdOfKind, so both give the same answer for every kind.
 */
using System;

namespace K3Daten
{
    /// <summary>
    /// One row of a course's participant list: the person, the role on the course, the contract
    /// and the display columns derived from them.
    /// </summary>
    public class DataRepresentationParticipantslist : IParticipantBookingRelation
    {
        public int Nr { get; set; }
        public int SortNR { get; set; }
        public int TNID { get; set; }
        public int IDNMTable { get; set; }
        public int Reference { get; set; }
        public int GroupIndex { get; set; }
        public string GuidKursID { get; set; }
        public string Anrede { get; set; }
        public string VorgestellterTitel { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string NachgestellterTitel { get; set; }
        public string Geschlecht { get; set; }
        public DateTime Birthday { get; set; }
        public DateTime birthday { get; set; }
        public string Charkateristika { get; set; }
        public languageChoise.languages CustomerLanguage { get; set; }
        public bool Teamleiter { get; set; }
        public bool CoTeamleiter { get; set; }
        public bool Assistent { get; set; }
        public bool Teilnehmer { get; set; }
        public bool Nachholer { get; set; }
        public bool Unentschlossen { get; set; }
        public bool WarteListe { get; set; }
        public bool globaleWarteliste { get; set; }
        public bool storno { get; set; }
        public bool Leiter { get; set; }
        public bool Assi { get; set; }
        public bool Teil { get; set; }
        public bool Nachholer1 { get; set; }
        public bool Int { get; set; }
        public bool Warten { get; set; }
        /// <summary>
        /// May be null. GetParticipantIdOfKind reads Besteller and Applicant from it with null
        /// checks, so a row without a contract still resolves to the participant or to 0.
        /// </summary>
        public tblTarifeTeilnehmer Contract { get; set; }
        public int AutoIDNMTeilnehmerTarife { get; set; }
        public string Description { get; set; }
        public string ApplicantName { get; set; }
        public int Kursgruppenbildung { get; set; }
        public DateTime ErsterKursTag { get; set; }
        public string Buchungsvermerk { get; set; }
        public string Vermerk { get; set; }
        public bool BestaetigungBrief { get; set; }
        public bool BestaetigungBrief1 { get; set; }
        public bool ticketErzeugt { get; set; }
        public bool Certificate { get; set; }
        public bool bestanden { get; set; }
        public string VoucherCode { get; set; }
        public bool NachtraeglicheRechnungslegung { get; set; }
        public int LastPaidInvoice { get; set; }
        public int LastUnpaidInvoice { get; set; }

        public bool HasParticipantOfKind(TeilnehmerArt art)
        {
            // True exactly when the resolved id is nonzero. So Rechnungsempfaenger follows TNID
            // whenever there is no Besteller. Kontaktperson is true only when the contract has an
            // Applicant whose TNID is not 0.
            return GetParticipantIdOfKind(art) != 0;
        }

        /// <summary>
        /// The participant of the row, the invoice receiver (the contract's Besteller, else the
        /// participant) or the contact person (the contract's Applicant); 0 when there is none.
        /// </summary>
        public int GetParticipantIdOfKind(TeilnehmerArt art)
        {
            switch (art)
            {
                case TeilnehmerArt.Teilnehmer:
                    return TNID;
                case TeilnehmerArt.Rechnungsempfaenger:
                    // Falls back to the row's own participant. With Contract null, or a contract
                    // without Besteller, the result is TNID. With a Besteller whose TNID is 42,
                    // the result is 42.
                    return Contract?.Besteller?.TNID ?? TNID;
                case TeilnehmerArt.Kontaktperson:
                    // No fallback to the participant here: a missing contract or Applicant gives
                    // 0, so HasParticipantOfKind reports no contact person.
                    return Contract?.Applicant?.TNID ?? 0;
                default:
                    // Values outside the three named members, such as (TeilnehmerArt)0, land here
                    // and count as no person.
                    return 0;
            }
        }
    }
}
