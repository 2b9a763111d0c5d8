/*
 * Builds and fills two static DevExpress scheduler storages, and exports course dates from one of
 * them as iCalendar text. InitProjectsSchedulerData sets up project appointments, with internal
 * staff as resources. InitSchedulerData sets up course dates, with active rooms as resources in
 * the configured sort order. The VKalenderExporter overloads look up appointments in schedulerData
 * by their AutoIDKursDates custom field and pass them to ExportAppointments, so InitSchedulerData
 * must run before any export. Each overload writes to a memory stream and returns the result as a
 * string.
 */
using System;
using System.Data;
using System.Linq;
using DevExpress.XtraScheduler;
using System.Drawing;
using DevExpress.Xpo;
using K3Daten;
using System.IO;
using System.ServiceModel.Configuration;

namespace K3Daten.Data
{
    /// <summary>
    /// Holds no instance state: every member is static, so each Init method replaces its storage
    /// for the whole process.
    /// </summary>
    public class SchedulerInitialzer
    {
        #region Declarations
        // -------------------------------------------------------------------
        public static SchedulerStorage projectsSchedulerData;
        /// <summary>
        /// Course-date storage shared by all exporters; it stays null until InitSchedulerData runs,
        /// and any export before then fails on it.
        /// </summary>
        public static SchedulerStorage schedulerData;

        private static XPCollection xpLocations;



        /// <summary>
        /// Each call creates a new storage and rebinds it, so earlier references to
        /// projectsSchedulerData still point to the old instance.
        /// </summary>
        public static void InitProjectsSchedulerData()
        {
            // Create the storage.
            projectsSchedulerData = new SchedulerStorage();

            // Setup dependencies mappings.
            projectsSchedulerData.AppointmentDependencies.Mappings.DependentId = "BaseID";
            // Dependencies link appointments by BaseID, which is also the appointment Id mapping
            // below, so the dependent and parent values refer to the same key.
            projectsSchedulerData.AppointmentDependencies.Mappings.ParentId = "ReferenceToParent";

            projectsSchedulerData.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("GuidKursID", "GuidKursID"));




            // The Label mapping stores a position in this list, so the order matters: 0 is Keine,
            // 1 is the Sync label with Color.Empty, and 11 is Telefonanruf. Inserting an entry
            // would shift the meaning of stored values.
            projectsSchedulerData.Appointments.Labels.Add(SchedulerColorId.LabelNone, "Keine", "&Keine");
            projectsSchedulerData.Appointments.Labels.Add(Color.Empty, "Synchronisierung Kurskalender", "&Sync");
            projectsSchedulerData.Appointments.Labels.Add(SchedulerColorId.LabelVacation, "Urlaub", "&Urlaub");
            projectsSchedulerData.Appointments.Labels.Add(SchedulerColorId.LabelImportant, "Wichtig", "W&ichtig");
            projectsSchedulerData.Appointments.Labels.Add(SchedulerColorId.LabelBusiness, "Geschäftlich", "&Geschäftlich");
            projectsSchedulerData.Appointments.Labels.Add(SchedulerColorId.LabelPersonal, "Persönliche", "&Privat");
            projectsSchedulerData.Appointments.Labels.Add(SchedulerColorId.LabelMustAttend, "Teilnahme erforderlich", "Teiln&ahme erforderlich");
            projectsSchedulerData.Appointments.Labels.Add(SchedulerColorId.LabelTravelRequired, "Anreise einplanen", "&Anreise notwendig");
            projectsSchedulerData.Appointments.Labels.Add(SchedulerColorId.LabelNeedsPreparation, "Vorbereitung notwendig", "Vorbereitung &notwendig");
            projectsSchedulerData.Appointments.Labels.Add(SchedulerColorId.LabelBirthday, "Geburtstag", "Ge&burtstag");
            projectsSchedulerData.Appointments.Labels.Add(SchedulerColorId.LabelAnniversary, "Jahrestag", "J&ahrestag");
            projectsSchedulerData.Appointments.Labels.Add(SchedulerColorId.LabelPhoneCall, "Telefonanruf", "&Telefonanruf");


            // Setup appointments mappings.
            projectsSchedulerData.Appointments.Mappings.AllDay = "allDay";
            projectsSchedulerData.Appointments.Mappings.AppointmentId = "BaseID";
            projectsSchedulerData.Appointments.Mappings.Description = "Description";
            projectsSchedulerData.Appointments.Mappings.End = "EndTime";
            projectsSchedulerData.Appointments.Mappings.Label = "Label";
            projectsSchedulerData.Appointments.Mappings.Location = "AppointmentLocation";
            projectsSchedulerData.Appointments.Mappings.RecurrenceInfo = "RecurrenceStore";
            projectsSchedulerData.Appointments.Mappings.ReminderInfo = "ReminderStore";
            projectsSchedulerData.Appointments.Mappings.ResourceId = "ResourceIDs";
            projectsSchedulerData.Appointments.Mappings.Start = "StartTime";
            projectsSchedulerData.Appointments.Mappings.Status = "StatusInternalAppointments";
            projectsSchedulerData.Appointments.Mappings.Subject = "Headline";
            projectsSchedulerData.Appointments.Mappings.Type = "AppType";

            // With resource sharing, one appointment can belong to several staff resources, and
            // the ResourceIDs field holds that list rather than a single Id.
            projectsSchedulerData.Appointments.ResourceSharing = true;
            //
            // Storage settings.
            // Add statuses.
            projectsSchedulerData.Appointments.Statuses.Add(AppointmentStatusType.Free, "Urlaub", "&Free", Color.White);
            projectsSchedulerData.Appointments.Statuses.Add(AppointmentStatusType.Tentative, "Meeting", "&Tentative", Color.FromArgb(0x4A, 0x87, 0xE2));
            projectsSchedulerData.Appointments.Statuses.Add(AppointmentStatusType.Busy, "Gebucht", "&Busy", Color.FromArgb(0x4A, 0x87, 0xE2));
            projectsSchedulerData.Appointments.Statuses.Add(AppointmentStatusType.OutOfOffice, "Nicht im Büro", "&Out Of Office", Color.FromArgb(0xD9, 0x53, 0x53));
            projectsSchedulerData.Appointments.Statuses.Add(AppointmentStatusType.WorkingElsewhere, "Geblockt", "&Working Elsewhere", Color.FromArgb(0x93, 0x7B, 0xD1));

            // Date-time saving mode is set to Storage.
            projectsSchedulerData.DateTimeSavingMode = DevExpress.XtraScheduler.DateTimeSavingMode.Storage;

            // Initialize resources.
            projectsSchedulerData.Resources.Mappings.Caption = "DisplayName";
            projectsSchedulerData.Resources.Mappings.Id = "TNID";
            projectsSchedulerData.Resources.Mappings.Image = "Passbild";
            


            // Bind the storage to the data source.
            DataHelper.FilterAppointments = DataHelper.AppoinmentsFilter.AllDates;
            // The appointment filter is set to all dates just before the project appointments are
            // queried from the default XPO session.
            projectsSchedulerData.Appointments.DataSource = DataHelper.CalenderAppointmentsProjects(null, DevExpress.Xpo.XpoDefault.Session);
            // ToList takes a snapshot, so staff added to xpTeilnehmerIntern later do not appear as
            // resources until this method runs again. Only course leaders or internal staff are
            // included.
            projectsSchedulerData.Resources.DataSource = centralTempDataStore.Instance().xpTeilnehmerIntern.Where(x => x.CourseLeader || x.internerMitarbeiter).ToList();


        }

        /// <summary>
        /// Sets custom fields, mappings, statuses and resources before binding the appointment data
        /// source at the very end.
        /// </summary>
        public static void InitSchedulerData()
        {


            // Create the storage.
            schedulerData = new SchedulerStorage();
            // Custom fields copy extra course data onto each appointment. The exporters rely on
            // AutoIDKursDates to find appointments again, so removing that mapping would make
            // every export empty.
            schedulerData.Appointments.CustomFieldMappings.Add(new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("NotContinued", "notContinued", DevExpress.XtraScheduler.FieldValueType.Integer));
            // These paths follow XPO member syntax: a trailing ! refers to the referenced object
            // itself, and !Key to its key value.
            schedulerData.Appointments.CustomFieldMappings.Add(new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("KursIDReftblKursPool", "KursIDReftblKursPool!"));
            schedulerData.Appointments.CustomFieldMappings.Add(new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("KursIDReftblKursPoolKey", "KursIDReftblKursPool!Key"));
            schedulerData.Appointments.CustomFieldMappings.Add(new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("KursOrtID", "KursOrtID!"));
            schedulerData.Appointments.CustomFieldMappings.Add(new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("This", "This"));
            schedulerData.Appointments.CustomFieldMappings.Add(new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("KursName", "Kursname", DevExpress.XtraScheduler.FieldValueType.String));
            schedulerData.Appointments.CustomFieldMappings.Add(new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("KursKurz", "Kurskurz", DevExpress.XtraScheduler.FieldValueType.String));

            // Reads the nested GuidKursID of the GuidKursID reference. The custom field name uses
            // a lower-case k, unlike the project storage's GuidKursID.
            schedulerData.Appointments.CustomFieldMappings.Add(new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("GuidkursID", "GuidKursID.GuidKursID"));
            schedulerData.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("AutoIDKursDates", "AutoIDKursDates", FieldValueType.Integer));
            schedulerData.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("Kursnummer", "Kursnummer", FieldValueType.String));
            schedulerData.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("DetaillierteInfos", "DetaillierteInfos", FieldValueType.String));
            schedulerData.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("KursFarbe", "KursFarbe", FieldValueType.Integer));
            schedulerData.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("VeranstalterAdresseID", "VeranstalterAdresseID", FieldValueType.Integer));
            schedulerData.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("GebietsZuordnung", "GebietsZuordnung", FieldValueType.String));


            // Setup appointments mappings.
            schedulerData.Appointments.Mappings.AllDay = "allDay";
            schedulerData.Appointments.Mappings.Description = "SchedulerMemoPlainText";
            schedulerData.Appointments.Mappings.End = "EndTime";
            schedulerData.Appointments.Mappings.Label = "Label";
            schedulerData.Appointments.Mappings.Location = "Location";
            schedulerData.Appointments.Mappings.RecurrenceInfo = "RecurrenceStore";
            schedulerData.Appointments.Mappings.ReminderInfo = "ReminderStore";
            // A single room key per appointment; it must match the resource Id field
            // IDtblStandortDetails for the date to appear in that room's row.
            schedulerData.Appointments.Mappings.ResourceId = "KursRaumID!Key";
            schedulerData.Appointments.Mappings.Start = "StartTime";
            schedulerData.Appointments.Mappings.Status = "StatusInt";
            schedulerData.Appointments.Mappings.Subject = "DisplayedKursNameLong";
            schedulerData.Appointments.Mappings.Type = "AppType";

            //
            // Storage settings.
            schedulerData.Appointments.Statuses.Clear();
            // Add statuses.
            schedulerData.Appointments.Statuses.Add(AppointmentStatusType.Free, "geplant", "&geplant", Color.OrangeRed);
            // Several entries share the Custom type and differ only by position and colour. The
            // stored integer selects by index: 0 geplant, 1 freigegeben, 2 stattfinden, 3
            // verschoben, 4 gestrichen, 5 Begonnen, 6 erledigt, 7 Angebot.
            schedulerData.Appointments.Statuses.Add(AppointmentStatusType.Custom, "Zur Buchung freigegeben", "&freigegeben", Color.Gold);
            schedulerData.Appointments.Statuses.Add(AppointmentStatusType.Custom, "wird stattfinden", "&stattfinden", Color.Orange);
            schedulerData.Appointments.Statuses.Add(AppointmentStatusType.Tentative, "verschoben", "&verschoben", Color.FromArgb(0x4A, 0x87, 0xE2));
            schedulerData.Appointments.Statuses.Add(AppointmentStatusType.Busy, "gestrichen", "&gestrichen", Color.Magenta);
            schedulerData.Appointments.Statuses.Add(AppointmentStatusType.OutOfOffice, "Begonnen", "&Begonnen", Color.GreenYellow);
            schedulerData.Appointments.Statuses.Add(AppointmentStatusType.Custom, "erledigt", "&erledigt", Color.Gray);
            schedulerData.Appointments.Statuses.Add(AppointmentStatusType.Custom, "Angebot", "&Angebot", Color.AliceBlue);
            schedulerData.EnableReminders = false;
            // Room colours are stored as ARGB integers, which is how the RaumFarbe field mapped
            // below is read.
            schedulerData.Resources.ColorSaving = ColorSavingType.ArgbColor;

            // Initialize resources.
            schedulerData.Resources.Mappings.Caption = "DisplayName";
            schedulerData.Resources.Mappings.Color = "RaumFarbe";
            schedulerData.Resources.Mappings.Id = "IDtblStandortDetails";
            schedulerData.Resources.Mappings.Image = "RaumIcon";

            // The query is only built here and runs when one of the switch cases calls ToList.
            XPQuery<tblKursortDetails> ortedetails = new XPQuery<tblKursortDetails>(DevExpress.Xpo.XpoDefault.Session);
            // The settings are loaded first so that the sort mode and location display read below
            // are current.
            K3.classes.publicProperties.Instance().load();
            // Every case keeps only rooms of active sites and differs only in ordering. If the
            // setting matches none of the four values, Resources.DataSource stays unset and no
            // rooms are shown.
            switch ((K3.classes.publicProperties.Instance().PropertiesClass.RaumSortierungInDerKursplanung))
            {
                // This case orders the rooms by their name.
                case KursOrganizer.CProperties.sortierungRaeume.ROOM_SORT_NAME_ALLIGATOR:
                    var ziel = ortedetails.Where(c => c.tblKursstandorte.Aktiv).OrderBy(c => c.Raum);
                    schedulerData.Resources.DataSource = ziel.ToList();
                    break;
                case KursOrganizer.CProperties.sortierungRaeume.ROOM_SORT_STANDORT:
                    // Rooms are grouped by site name and sorted by room name within each site; for
                    // example, two rooms A and B at one site stay together and appear as A, B.
                    var ziel3 = ortedetails.Where(c => c.tblKursstandorte.Aktiv).OrderBy(c => c.refTotblKurstandorte.Standortname).ThenBy(c => c.Raum);
                    schedulerData.Resources.DataSource = ziel3.ToList();
                    break;
                case KursOrganizer.CProperties.sortierungRaeume.ROOM_SORT_SORTIERUNG:
                    var ziel2 = ortedetails.Where(c => c.tblKursstandorte.Aktiv).OrderBy(c => c.Reihenfolge);
                    schedulerData.Resources.DataSource = ziel2.ToList();
                    break;
                case KursOrganizer.CProperties.sortierungRaeume.ROOM_SORT_ORT:
                    var ziel4 = ortedetails.Where(c => c.tblKursstandorte.Aktiv).OrderBy(c => c.refTotblKurstandorte.Standort);
                    schedulerData.Resources.DataSource = ziel4.ToList();
                    break;
            }
            // This overrides the caption mapping set above, so resources show the complete
            // location text when that display mode is configured.
            if (K3.classes.publicProperties.Instance().PropertiesClass.KursplanungAnzeigeDerLocation == KursOrganizer.CProperties.KursOrtanzeige.komplett)
                schedulerData.Resources.Mappings.Caption = "DisplayNameKomplett";

            // The list is bound directly, without a copy, so the storage reflects that shared
            // collection.
            schedulerData.Appointments.DataSource = centralTempDataStore.Instance().xpKursTermineIntern;
        }

		#endregion

		#region Export

		/// <summary>
		/// Returns the iCalendar text for all of the participant's booked dates that start after
		/// today. Dates not loaded in schedulerData are skipped silently.
		/// </summary>
		public static string VKalenderExporter(tblTeilnehmer teil)
		{
			// Any failure while querying or exporting is passed on to the caller, so an empty
			// result only means "no dates".
			string sReturn = string.Empty;
			try
			{
				XPQuery<tblNMKurseTeilnehmer> VKurszuphr13 = new XPQuery<tblNMKurseTeilnehmer>(DevExpress.Xpo.XpoDefault.Session);
				// Only the AutoIDKursDates numbers are projected; the query runs when the foreach
				// enumerates it.
				var Kurse = VKurszuphr13.Where(c => c.RefIDtblTeilnehmer.TNID == teil.TNID && c.RefIDtblKursTimeline.StartTime > DateTime.Today).Select(c => c.RefIDtblKursTimeline.AutoIDKursDates);
				DateTime now = DateTime.Today;
				DevExpress.XtraScheduler.AppointmentBaseCollection aptbColl = schedulerData.GetAppointments(new TimeInterval(now, now.AddDays(730)), false);
				var newApts = new DevExpress.XtraScheduler.AppointmentBaseCollection();
				Appointment apt1;
				// Each Id is found by a linear search of all loaded appointments, and only the
				// first match is used. For example, if bookings give Ids 17 and 42 but only 17 is
				// loaded, the export holds one event.
				foreach (int appoint in Kurse)
				{
					apt1 = schedulerData.Appointments.Items.Find(apt =>
					{
						// Convert.ToInt32 turns a missing (null) custom field into 0, so such
						// appointments never match a real positive Id.
						return (Convert.ToInt32(apt.CustomFields["AutoIDKursDates"]) == appoint);
					});
					if (apt1 != null)
					{
						newApts.Add(apt1);
					}
				}

				using (var stream2 = new MemoryStream())
				{
					// The reader is created before anything is written; StreamReader does not read
					// on construction. Disposing it also disposes the memory stream.
					using (var reader = new StreamReader(stream2))
					{
						ExportAppointments(stream2, newApts);
						// The exporter leaves the position at the end, so without rewinding
						// ReadToEnd would return an empty string.
						stream2.Seek(0, SeekOrigin.Begin);
						sReturn = reader.ReadToEnd();
					}
				}
			}
			catch
			{
				throw;
			}
			finally
			{
			}

			return sReturn;
		}

        //OfflineKurstermineMain exportieren für einen Kurs
		public static string VKalenderExporter(tblTeilnehmer teil, tblKursTimelineMainEntry main)
		{
			string sReturn = string.Empty;
			try
			{
				XPQuery<tblNMKurseTeilnehmer> VKurszuphr13 = new XPQuery<tblNMKurseTeilnehmer>(DevExpress.Xpo.XpoDefault.Session);
				// Bookings are matched by the course's GuidKursID through the timeline entry, in
				// addition to the participant's TNID.
				var Kurse = VKurszuphr13.Where(c => c.RefIDtblTeilnehmer.TNID == teil.TNID && c.RefIDtblKursTimeline.GuidKursID.GuidKursID == main.GuidKursID).Select(c => c.RefIDtblKursTimeline.AutoIDKursDates);
				DateTime now = DateTime.Today;
				DevExpress.XtraScheduler.AppointmentBaseCollection aptbColl = schedulerData.GetAppointments(new TimeInterval(now, now.AddDays(730)), false);
				var newApts = new DevExpress.XtraScheduler.AppointmentBaseCollection();
				Appointment apt1;
				foreach (int appoint in Kurse)
				{
					apt1 = schedulerData.Appointments.Items.Find(apt =>
					{
						return (Convert.ToInt32(apt.CustomFields["AutoIDKursDates"]) == appoint);
					});
					if (apt1 != null)
					{

						newApts.Add(apt1);
					}
				}

				using (var stream2 = new MemoryStream())
				{
					using (var reader = new StreamReader(stream2))
					{
						ExportAppointments(stream2, newApts);

						stream2.Seek(0, SeekOrigin.Begin);
						sReturn = reader.ReadToEnd();
					}
				}
			}
			catch
			{
				throw;


			}
			finally
			{


			}

			return sReturn;
		}
		/// <summary>
		/// Exports every loaded date of one course, taken from its KursTimeLine entries, with no
		/// participant or date filter.
		/// </summary>
		public static string VKalenderExporter(tblKursTimelineMainEntry main)
		{
			string sReturn = string.Empty;
			try
			{
				DateTime now = DateTime.Today;
				DevExpress.XtraScheduler.AppointmentBaseCollection aptbColl = schedulerData.GetAppointments(new TimeInterval(now, now.AddDays(730)), false);
				var newApts = new DevExpress.XtraScheduler.AppointmentBaseCollection();
				Appointment apt1;
				foreach (tblKursTimeline ktl in main.KursTimeLine)
				{
					apt1 = schedulerData.Appointments.Items.Find(apt =>
					{
						// The comparison uses each timeline entry's own AutoIDKursDates, so the
						// appointment list follows the order of main.KursTimeLine.
						return (Convert.ToInt32(apt.CustomFields["AutoIDKursDates"]) == ktl.AutoIDKursDates);
					});
					if (apt1 != null)
					{

						newApts.Add(apt1);
					}
				}

				using (var stream2 = new MemoryStream())
				{
					using (var reader = new StreamReader(stream2))
					{
						ExportAppointments(stream2, newApts);

						stream2.Seek(0, SeekOrigin.Begin);
						sReturn = reader.ReadToEnd();
					}
				}
			}
			catch
			{
				throw;


			}
			finally
			{


			}

			return sReturn;
		}

        /// <summary>
        /// A null stream returns without writing anything. Otherwise the exporter uses
        /// schedulerData for status and label definitions while writing only the given
        /// appointments.
        /// </summary>
        public static void ExportAppointments(Stream stream, DevExpress.XtraScheduler.AppointmentBaseCollection appointmentBaseCollection)
        {
			if (stream == null)
                return;
            DevExpress.XtraScheduler.iCalendar.iCalendarExporter exporter = new DevExpress.XtraScheduler.iCalendar.iCalendarExporter(SchedulerInitialzer.schedulerData, appointmentBaseCollection);
            // This value is written as the calendar's product identifier in the exported text.
            exporter.ProductIdentifier = @"-//Die Seminarverwaltung//k:3//DE";
            // A new handler is attached to each new exporter, so it runs once per appointment of
            // this export only.
            exporter.AppointmentExporting += new AppointmentExportingEventHandler(exporter_AppointmentExporting);
            exporter.Export(stream);
        }
        /// <summary>
        /// Called for each appointment before it is written; setting e.Cancel to true leaves that
        /// appointment out of the output.
        /// </summary>
        private static void exporter_AppointmentExporting(object sender, DevExpress.XtraScheduler.AppointmentExportingEventArgs e)
		{
			var apt = e.Appointment;
			bool ns = apt.IsRecurring == true ? false : false;
			if (ns)
				e.Cancel = true;
		}
		#endregion
	}
}
