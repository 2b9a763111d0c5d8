using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A course series: courses booked together, listed by GUID in groupGuidCollection.
    /// </summary>
    public class tblCourseBookingGroups : XPCustomObject
    {
        public tblCourseBookingGroups(Session session) : base(session) { }
        public tblCourseBookingGroups() : base() { }

        [Size(SizeAttribute.Unlimited)]
        public string groupGuidCollection { get; set; }
        public string repGuid { get; set; }
    }
}
