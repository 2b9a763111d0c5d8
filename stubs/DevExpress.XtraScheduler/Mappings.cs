// Stand-in for DevExpress XtraScheduler, which no registry serves here: which member of a data row fills which field (a path: A.B nested, A! the referenced object, A!Key its key, This the row).
namespace DevExpress.XtraScheduler
{
    public class AppointmentMappingInfo
    {
        public string AllDay { get; set; }
        public string AppointmentId { get; set; }
        public string Description { get; set; }
        public string End { get; set; }
        public string Label { get; set; }
        public string Location { get; set; }
        public string RecurrenceInfo { get; set; }
        public string ReminderInfo { get; set; }
        public string ResourceId { get; set; }
        public string Start { get; set; }
        public string Status { get; set; }
        public string Subject { get; set; }
        public string Type { get; set; }
    }

    public class ResourceMappingInfo
    {
        public string Caption { get; set; }
        public string Id { get; set; }
        public string Image { get; set; }
        public string Color { get; set; }
    }

    public class AppointmentDependencyMappingInfo
    {
        public string DependentId { get; set; }
        public string ParentId { get; set; }
    }

    public class AppointmentCustomFieldMapping
    {
        public AppointmentCustomFieldMapping(string name, string member, FieldValueType valueType = FieldValueType.Object)
        {
            Name = name;
            Member = member;
            ValueType = valueType;
        }

        internal string Name { get; }
        internal string Member { get; }
        internal FieldValueType ValueType { get; }
    }
}
