/*
 * Maps a series booking as an XPO persistent object and declares no properties of its own.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A series booking.
    /// </summary>
    public class tblSerienbuchung : XPCustomObject
    {
        public tblSerienbuchung(Session session) : base(session) { }
        public tblSerienbuchung() : base() { }
    }
}
