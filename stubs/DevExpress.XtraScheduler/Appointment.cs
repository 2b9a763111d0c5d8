// Stand-in for DevExpress XtraScheduler, which no registry serves here: an appointment with the fields and custom fields that the mappings read from its row.
using System;
using System.Collections.Generic;

namespace DevExpress.XtraScheduler
{
    public class Appointment
    {
        internal Appointment(AppointmentStorage storage, object row)
        {
            AppointmentMappingInfo map = storage.Mappings;
            Id = AppointmentStorage.Read(row, map.AppointmentId);
            Start = Convert.ToDateTime(AppointmentStorage.Read(row, map.Start));
            End = Convert.ToDateTime(AppointmentStorage.Read(row, map.End));
            AllDay = Convert.ToBoolean(AppointmentStorage.Read(row, map.AllDay));
            Subject = AppointmentStorage.Read(row, map.Subject)?.ToString();
            Description = AppointmentStorage.Read(row, map.Description)?.ToString();
            Location = AppointmentStorage.Read(row, map.Location)?.ToString();
            object status = AppointmentStorage.Read(row, map.Status);
            Status = status == null ? (AppointmentStatusType?)null
                : Convert.ToInt32(status) < storage.Statuses.Count ? storage.Statuses[Convert.ToInt32(status)].Type : AppointmentStatusType.Custom;
            // A type other than 0 (normal) is a recurrence pattern or one of its occurrences.
            IsRecurring = Convert.ToInt32(AppointmentStorage.Read(row, map.Type)) != 0;
            foreach (AppointmentCustomFieldMapping field in storage.CustomFieldMappings)
            {
                object value = AppointmentStorage.Read(row, field.Member);
                CustomFields[field.Name] = value == null ? null
                    : field.ValueType == FieldValueType.Integer ? Convert.ToInt32(value)
                    : field.ValueType == FieldValueType.String ? value.ToString() : value;
            }
        }

        public CustomFieldCollection CustomFields { get; } = new CustomFieldCollection();

        public bool IsRecurring { get; }

        /// <summary>
        /// These fields are internal and read-only in this stub and are fixed when the row is read,
        /// while DevExpress exposes Id, Start, End, AllDay, Subject, Description and Location as
        /// public, settable members of Appointment.
        /// </summary>
        internal object Id { get; }
        internal DateTime Start { get; }
        internal DateTime End { get; }
        internal bool AllDay { get; }
        internal string Subject { get; }
        internal string Description { get; }
        internal string Location { get; }
        internal AppointmentStatusType? Status { get; }
    }

    public class CustomFieldCollection
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>The field's value; null for a field that is not mapped.</summary>
        public object this[string name]
        {
            get => values.TryGetValue(name, out object value) ? value : null;
            internal set => values[name] = value;
        }
    }
}
