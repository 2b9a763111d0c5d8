namespace K3Daten
{
    /// <summary>
    /// A record that links the persons of one booking: the participant, the invoice receiver and
    /// the contact person.
    /// </summary>
    public interface IParticipantBookingRelation
    {
        bool HasParticipantOfKind(TeilnehmerArt art);

        /// <summary>
        /// The TNID of the person of that kind in this record.
        /// </summary>
        int GetParticipantIdOfKind(TeilnehmerArt art);
    }
}
