using System;
using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A change of project data, kept like replikationsStatus. The files name its enums only as
    /// parameter types and use no value of them.
    /// </summary>
    public class ProjectInformationStates : XPCustomObject
    {
        public enum propClass
        {
        }

        public enum repStatus
        {
        }

        public ProjectInformationStates(Session session) : base(session) { }
        public ProjectInformationStates() : base() { }

        public string guidToUse { get; set; }
        public propClass propertyClass { get; set; }
        public repStatus Status { get; set; }
        public DateTime timeStamp { get; set; }
        public string user { get; set; }
        public bool verarbeitet { get; set; }
    }
}
