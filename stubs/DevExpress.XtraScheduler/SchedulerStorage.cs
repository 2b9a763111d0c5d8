// Stand-in for DevExpress XtraScheduler, which no registry serves here: the storage of appointments and resources bound to data rows.
using System.Linq;

namespace DevExpress.XtraScheduler
{
    public class SchedulerStorage
    {
        public AppointmentStorage Appointments { get; } = new AppointmentStorage();

        public ResourceStorage Resources { get; } = new ResourceStorage();

        public AppointmentDependencyStorage AppointmentDependencies { get; } = new AppointmentDependencyStorage();

        public DateTimeSavingMode DateTimeSavingMode { get; set; }

        public bool EnableReminders { get; set; }

        /// <summary>The appointments that lie within the interval, wholly or in part.</summary>
        public AppointmentBaseCollection GetAppointments(TimeInterval interval, bool useLastFetchedData)
        {
            var found = new AppointmentBaseCollection();
            // This stub ignores useLastFetchedData and does not expand recurring series into
            // occurrences, while DevExpress returns each occurrence that falls within the
            // interval.
            found.AddRange(Appointments.Items.Where(a => a.Start < interval.End && a.End > interval.Start));
            return found;
        }
    }

    public class ResourceStorage
    {
        public ResourceMappingInfo Mappings { get; } = new ResourceMappingInfo();

        public object DataSource { get; set; }

        public ColorSavingType ColorSaving { get; set; }
    }

    public class AppointmentDependencyStorage
    {
        public AppointmentDependencyMappingInfo Mappings { get; } = new AppointmentDependencyMappingInfo();
    }

    public class TimeInterval
    {
        public TimeInterval(System.DateTime start, System.DateTime end)
        {
            Start = start;
            End = end;
        }

        public System.DateTime Start { get; }

        public System.DateTime End { get; }
    }
}
