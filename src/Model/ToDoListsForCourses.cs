using DevExpress.Xpo;

namespace K3Daten
{
    /// <summary>
    /// A to-do item of a course, made from the to-do list of its template.
    /// </summary>
    public class ToDoListsForCourses : XPCustomObject
    {
        /// <summary>
        /// Stored through UsedOutPut by number, so toBeDone is 0 and doneAlready is 1; reordering
        /// the members changes the meaning of existing rows.
        /// </summary>
        public enum stateDateToShow
        {
            toBeDone,
            doneAlready
        }

        public ToDoListsForCourses(Session session) : base(session) { }
        public ToDoListsForCourses() : base() { }

        [Association("tblKursTimelineMainEntry-ToDoListForCourse")]
        public tblKursTimelineMainEntry CourseReference { get; set; }
        public string Description { get; set; }
        public string DescriptionEN { get; set; }
        public string DescriptionFR { get; set; }
        public string DescriptionIT { get; set; }
        public CustomDataExtensions.datatypes valueType { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Value { get; set; }
        public bool isRequired { get; set; }
        public bool isMutliSelectable { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string listItems { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string listItemsEN { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string listItemsFR { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string listItemsIT { get; set; }
        public string AttachedGroups { get; set; }
        public int ToDoListDaysBeforeCourseStart { get; set; }
        public int ToDoListDaysBeforeCourseEnds { get; set; }
        public stateDateToShow UsedOutPut { get; set; }
        public bool ClosedCase { get; set; }
        public string repGuid { get; set; }
    }
}
