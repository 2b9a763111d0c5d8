// Stand-in for DevExpress XtraScheduler, which no registry serves here: appointments read from the rows of DataSource through the mappings, with their labels and statuses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace DevExpress.XtraScheduler
{
    public class AppointmentStorage
    {
        public AppointmentMappingInfo Mappings { get; } = new AppointmentMappingInfo();

        public List<AppointmentCustomFieldMapping> CustomFieldMappings { get; } = new List<AppointmentCustomFieldMapping>();

        public AppointmentLabelCollection Labels { get; } = new AppointmentLabelCollection();

        public AppointmentStatusCollection Statuses { get; } = new AppointmentStatusCollection();

        public bool ResourceSharing { get; set; }

        public object DataSource { get; set; }

        /// <summary>One appointment for each row of DataSource, read anew on every call.</summary>
        public AppointmentCollection Items
        {
            get
            {
                var items = new AppointmentCollection();
                if (DataSource is IEnumerable rows)
                    items.AddRange(rows.Cast<object>().Select(row => new Appointment(this, row)));
                return items;
            }
        }

        /// <summary>Reads a mapped member path from a row; null when the path or a member on it is missing.</summary>
        internal static object Read(object row, string path)
        {
            if (string.IsNullOrEmpty(path) || path == "This")
                return string.IsNullOrEmpty(path) ? null : row;
            object value = row;
            foreach (string part in path.Split('.'))
            {
                string[] member = part.Split('!');
                value = value?.GetType().GetProperty(member[0])?.GetValue(value);
                if (value != null && member.Length > 1 && member[1] == "Key")
                    value = value.GetType().GetProperties().FirstOrDefault(p => p.IsDefined(typeof(DevExpress.Xpo.KeyAttribute)))?.GetValue(value) ?? value;
            }
            return value;
        }
    }

    public class AppointmentCollection : List<Appointment>
    {
    }

    public class AppointmentBaseCollection : List<Appointment>
    {
    }

    public class AppointmentLabelCollection : List<(object Key, string DisplayName, string MenuCaption)>
    {
        public void Add(SchedulerColorId colorId, string displayName, string menuCaption) => Add((colorId, displayName, menuCaption));

        public void Add(Color color, string displayName, string menuCaption) => Add((color, displayName, menuCaption));
    }

    public class AppointmentStatusCollection : List<(AppointmentStatusType Type, string DisplayName, string MenuCaption, Color Color)>
    {
        public void Add(AppointmentStatusType type, string displayName, string menuCaption, Color color) => Add((type, displayName, menuCaption, color));
    }
}
