using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A record of the contact selection from which the columns of the generated grid row are
    /// read.
    /// </summary>
    public class XpandoWorkbenchItem
    {
        private readonly IParticipantBookingRelation relation;

        public XpandoWorkbenchItem(IParticipantBookingRelation relation)
        {
            this.relation = relation;
        }

        /// <summary>
        /// The person of the given kind in this record, or null when the record has none.
        /// </summary>
        public tblTeilnehmer GetParticipant(TeilnehmerArt art)
        {
            if (!relation.HasParticipantOfKind(art))
                return null;
            return XpoDefault.Session.GetObjectByKey<tblTeilnehmer>(relation.GetParticipantIdOfKind(art));
        }
    }
}
