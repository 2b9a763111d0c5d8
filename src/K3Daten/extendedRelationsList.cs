using System.Collections.Generic;

namespace K3Daten
{
    /// <summary>
    /// A relationship of a contact to another contact, e.g. "Vorgesetzter".
    /// </summary>
    public class extendedRelations
    {
        public string RelationDescription { get; set; }
        public int TNID_Relation { get; set; }
    }

    /// <summary>
    /// The relationships of a contact (tblTeilnehmer.extendedRelationshipMapping).
    /// </summary>
    public class extendedRelationsList
    {
        public List<extendedRelations> Data { get; set; } = new List<extendedRelations>();
    }
}
