/*
 * Persistent project task type with no fields beyond its two XPO constructors.
 */
using DevExpress.Xpo;

namespace K3Daten
{
    public class ProjectsTask : XPCustomObject
    {
        public ProjectsTask(Session session) : base(session) { }
        public ProjectsTask() : base() { }
    }
}
