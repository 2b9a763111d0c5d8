// Stand-in for DevExpress XtraScheduler, which no registry serves here: the event raised for each appointment before it is exported.
namespace DevExpress.XtraScheduler
{
    public delegate void AppointmentExportingEventHandler(object sender, AppointmentExportingEventArgs e);

    public class AppointmentExportingEventArgs : System.EventArgs
    {
        internal AppointmentExportingEventArgs(Appointment appointment)
        {
            Appointment = appointment;
        }

        public Appointment Appointment { get; }

        public bool Cancel { get; set; }
    }
}
