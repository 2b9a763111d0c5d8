/*
 * Persistent project base template with no fields of its own, only the session and default
 * constructors.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    public class ProjectBaseTemplate : XPCustomObject
    {
        public ProjectBaseTemplate(Session session) : base(session) { }
        public ProjectBaseTemplate() : base() { }
    }
}
