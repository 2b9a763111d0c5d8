/*
 * Persistent project keyed by a Guid that XPO generates. It owns a collection of attached
 * tblTeilnehmer records through a named association.
 */
using System;
using DevExpress.Xpo;

namespace K3Daten
{
    public class Projects : XPCustomObject
    {
        public Projects(Session session) : base(session) { }
        public Projects() : base() { }

        [Key(true)]
        public Guid ProjectID { get; set; }

        /// <summary>
        /// The participant groups attached to the project.
        /// </summary>
        [Association("Projects-AttachedTeilnehmerForProjectReference")]
        public XPCollection<tblTeilnehmer> AttachedTeilnehmerForProjectReference => GetCollection<tblTeilnehmer>(nameof(AttachedTeilnehmerForProjectReference));
    }
}
