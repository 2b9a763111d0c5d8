/*
 * Maps a note row through XPO; it declares two constructors, repGuid and an empty notizGrund enum.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A note.
    /// </summary>
    public class tblNotizen : XPCustomObject
    {
        public enum notizGrund
        {
        }

        public tblNotizen(Session session) : base(session) { }
        public tblNotizen() : base() { }

        public string repGuid { get; set; }
    }
}
