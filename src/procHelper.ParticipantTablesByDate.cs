/*
 * Builds participant tables for a single course within a date window, using XPO queries on the
 * session passed in or on XpoDefault.Session. Each table method filters the course's timeline
 * entries by role flags and projects the participant plus those flags. It removes duplicate
 * projections and then looks up that participant's tariff booking for the same course to fill the
 * description and booking-note columns. A failure while filling one row drops only that row, so
 * the rest of the table is still returned. A separate helper numbers an already loaded participant
 * list in place and copies its flags into shorter-named properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Xpo;
using K3Daten.Data;

namespace K3Daten
{
    public static partial class procHelper
    {
        /// <summary>
        /// Returns one row per distinct participant/flag combination for course guid whose timeline
        /// entries lie fully inside start..end and who are flagged Teilnehmer or Nachholer. Only
        /// tariff bookings not marked Expired supply Description and Buchungsvermerk.
        /// </summary>
        public static DataTable dtMapDistinctTeilnehmerOhneTeamleiterMitDatum
           (Guid guid, DateTime start, DateTime end, Session ses)
        {
            DataTable dtBack = new DataTable();

            // The table was created just above with no columns, so this block runs on every call
            // and fixes the column set and types the rows below write into.
            if (dtBack.Columns.Contains("GuidKursID") == false)
            {
                dtBack.Columns.Add("GuidKursID", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Anrede", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Nachname", System.Type.GetType("System.String"));
                dtBack.Columns.Add("GroupIndex", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Vorname", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Teamleiter", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("WarteListe", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Teilnehmer", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Assistent", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Nachholer", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Unentschlossen", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("TNID", System.Type.GetType("System.Int32"));
                // Kursinfo
                dtBack.Columns.Add("Description", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Buchungsvermerk", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Birthday", System.Type.GetType("System.DateTime"));
                dtBack.Columns.Add("Reference", System.Type.GetType("System.String"));
            }

            // DateTime.MinValue is swapped for a parsed fixed date before querying. Because day
            // and month are both 01, the result is 1 January 1753 whichever of the two orders the
            // current culture reads first.
            if (start == DateTime.MinValue)
                start = DateTime.Parse("01.01.1753");
            DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer> xpq = new XPQuery<tblNMKurseTeilnehmer>(ses);
            DevExpress.Xpo.XPQuery<tblTarifeTeilnehmer> _xpaTT = new XPQuery<tblTarifeTeilnehmer>(ses);

            // A timeline entry matches only if it starts at or after start and ends at or before
            // end. Distinct works on the whole projection, so a participant stays a single row
            // only while its flags agree. For example, Teilnehmer on one date and Nachholer on
            // another gives two rows for the same person.
            var tmpListe = xpq.Where(c => c.GuidIDKurs == guid &&
                                       c.RefIDtblKursTimeline.StartTime >= start && c.RefIDtblKursTimeline.EndTime <= end &&
                                       (c.Teilnehmer == true || c.Nachholer == true)).
                          Select(c => new
                          {
                              RefIDtblTeilnehmer = c.RefIDtblTeilnehmer,
                              Teilnehmer = c.Teilnehmer,
                              Teamleiter = c.Teamleiter,
                              Unentschlossen = c.Unentschlossen,
                              WarteListe = c.WarteListe,
                              Assistent = c.Assistent,
                              Nachholer = c.Nachholer
                          }).Distinct();

            // Tariff bookings are narrowed to this course and to those not marked Expired; the
            // per-row lookup below searches only these.
            var objWithItems = _xpaTT.Where(c => c.GuidIDFromCourse.GuidKursID == guid && c.Expired == false);

            foreach (var tn in tmpListe)
            {
                // Any exception while building this row skips it silently; rows already added
                // stay, and the loop goes on with the next participant.
                try
                {
                    DataRow dr = dtBack.NewRow();
                    // The course's bookings are filtered in memory by TNID. If a participant has
                    // several bookings, only the first one returned is used; with none, o2 is null
                    // and the else branch writes empty strings.
                    tblTarifeTeilnehmer o2 = objWithItems.AsEnumerable().Where(t => t.RefIDTeilnehmer.TNID == tn.RefIDtblTeilnehmer.TNID).FirstOrDefault();

                    // The Guid goes into a String column, so consumers read its text form.
                    dr["GuidKursID"] = guid;
                    dr["Anrede"] = tn.RefIDtblTeilnehmer.Anrede;
                    dr["Nachname"] = tn.RefIDtblTeilnehmer.Nachname;
                    dr["Vorname"] = tn.RefIDtblTeilnehmer.Vorname;
                    dr["Teamleiter"] = tn.Teamleiter;
                    dr["Nachholer"] = tn.Nachholer;
                    dr["Teilnehmer"] = tn.Teilnehmer;
                    dr["Assistent"] = tn.Assistent;
                    dr["Unentschlossen"] = tn.Unentschlossen;
                    dr["TNID"] = tn.RefIDtblTeilnehmer.TNID;
                    dr["Birthday"] = tn.RefIDtblTeilnehmer.Birthday;
                    // Kursinfo hinzufügen
                    if (o2 != null)
                    {
                        dr["Description"] = o2.RefIDToTarif.Description;
                        dr["Buchungsvermerk"] = o2.Buchungsvermerk;
                    }
                    else
                    {
                        dr["Description"] = string.Empty;
                        dr["Buchungsvermerk"] = string.Empty;
                    }

                    // A failure reading Reference or GroupIndex writes 0 instead of dropping the
                    // row, unlike failures elsewhere in this block.
                    try { dr["Reference"] = tn.RefIDtblTeilnehmer.Reference; } catch { dr["Reference"] = 0; }
                    try { dr["GroupIndex"] = tn.RefIDtblTeilnehmer.GroupIndex; } catch { dr["GroupIndex"] = 0; }

                    dtBack.Rows.Add(dr);
                }
                catch { }
            }

            // An empty table with the full schema is returned when nothing matches.
            return dtBack;
        }

        /// <summary>
        /// Same participant selection as dtMapDistinctTeilnehmerOhneTeamleiterMitDatum, with added
        /// contact and payment columns. Its booking lookup also includes expired tariff bookings.
        /// </summary>
        public static DataTable mapStuffToDataTableForKundeJALTERIX
           (Guid guid, DateTime start, DateTime end, Session ses)
        {
            DataTable dtBack = new DataTable();

            if (dtBack.Columns.Contains("GuidKursID") == false)
            {
                dtBack.Columns.Add("GuidKursID", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Anrede", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Nachname", System.Type.GetType("System.String"));
                dtBack.Columns.Add("GroupIndex", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Vorname", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Teamleiter", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("WarteListe", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Teilnehmer", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Assistent", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Nachholer", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Unentschlossen", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("TNID", System.Type.GetType("System.Int32"));
                // Kursinfo
                dtBack.Columns.Add("Description", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Buchungsvermerk", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Birthday", System.Type.GetType("System.DateTime"));
                dtBack.Columns.Add("Reference", System.Type.GetType("System.String"));
                // The extra columns are all strings, so fees and payment state are stored as
                // display text rather than numbers or flags.
                dtBack.Columns.Add("Nachweis", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Gebuehren", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Zahlungseingang", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Email", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Anschrift", System.Type.GetType("System.String"));
            }

            if (start == DateTime.MinValue)
                start = DateTime.Parse("01.01.1753");
            DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer> xpq = new XPQuery<tblNMKurseTeilnehmer>(ses);
            DevExpress.Xpo.XPQuery<tblTarifeTeilnehmer> _xpaTT = new XPQuery<tblTarifeTeilnehmer>(ses);

            var tmpListe = xpq.Where(c => c.GuidIDKurs == guid &&
                                       c.RefIDtblKursTimeline.StartTime >= start && c.RefIDtblKursTimeline.EndTime <= end &&
                                       (c.Teilnehmer == true || c.Nachholer == true)).
                          Select(c => new
                          {
                              RefIDtblTeilnehmer = c.RefIDtblTeilnehmer,
                              Teilnehmer = c.Teilnehmer,
                              Teamleiter = c.Teamleiter,
                              Unentschlossen = c.Unentschlossen,
                              WarteListe = c.WarteListe,
                              Assistent = c.Assistent,
                              Nachholer = c.Nachholer
                          }).Distinct();

            // Unlike the first method there is no Expired filter here, so an expired booking can
            // be the first match and supply fees and description.
            var objWithItems = _xpaTT.Where(c => c.GuidIDFromCourse.GuidKursID == guid);

            foreach (var tn in tmpListe)
            {
                try
                {
                    DataRow dr = dtBack.NewRow();
                    tblTarifeTeilnehmer o2 = objWithItems.AsEnumerable().Where(t => t.RefIDTeilnehmer.TNID == tn.RefIDtblTeilnehmer.TNID).FirstOrDefault();

                    dr["GuidKursID"] = guid;
                    dr["Anrede"] = tn.RefIDtblTeilnehmer.Anrede;
                    dr["Nachname"] = tn.RefIDtblTeilnehmer.Nachname;
                    dr["Vorname"] = tn.RefIDtblTeilnehmer.Vorname;
                    dr["Teamleiter"] = tn.Teamleiter;
                    dr["Nachholer"] = tn.Nachholer;
                    dr["Teilnehmer"] = tn.Teilnehmer;
                    dr["Assistent"] = tn.Assistent;
                    dr["Unentschlossen"] = tn.Unentschlossen;
                    dr["TNID"] = tn.RefIDtblTeilnehmer.TNID;
                    dr["Birthday"] = tn.RefIDtblTeilnehmer.Birthday;
                    dr["Email"] = tn.RefIDtblTeilnehmer.getEMail;
                    // Uses the participant's first address; when there is no address, or its
                    // htmlAdress is null, the cell is set to DBNull.
                    dr["Anschrift"] = tn.RefIDtblTeilnehmer.TeilnehmerAdresse.FirstOrDefault()?.htmlAdress ?? (object)DBNull.Value;

                    // totalTurnovers is formatted as currency using the current culture. Without a
                    // booking the cell is an empty string, not DBNull.
                    dr["Gebuehren"] = (o2 != null ? o2.totalTurnovers.ToString("c") : string.Empty);
                    // Written as "Ja" only when a booking exists and LastPaidInvoice is above
                    // zero. For example, LastPaidInvoice 0 or no booking gives "Nein".
                    dr["Zahlungseingang"] = (o2 != null && o2.LastPaidInvoice > 0 ? "Ja" : "Nein");
                    // Kursinfo hinzufügen
                    if (o2 != null)
                    {
                        dr["Description"] = o2.RefIDToTarif.Description;
                        dr["Buchungsvermerk"] = o2.Buchungsvermerk;
                    }
                    else
                    {
                        dr["Description"] = string.Empty;
                        dr["Buchungsvermerk"] = string.Empty;
                    }

                    try { dr["Reference"] = tn.RefIDtblTeilnehmer.Reference; } catch { dr["Reference"] = 0; }
                    try { dr["GroupIndex"] = tn.RefIDtblTeilnehmer.GroupIndex; } catch { dr["GroupIndex"] = 0; }

                    dtBack.Rows.Add(dr);
                }
                catch { }
            }

            return dtBack;
        }

        /// <summary>
        /// Convenience overload that runs the waiting-list query on XpoDefault.Session.
        /// </summary>
        public static DataTable dtMapDistinctTeilnehmerOhneTeamleiterMitDatumMitStornos
            (Guid guid, DateTime start, DateTime end)
        {
            return dtMapDistinctTeilnehmerOhneTeamleiterMitDatumMitStornos(guid, start, end, XpoDefault.Session);
        }

        /// <summary>
        /// Lists participants of course guid whose timeline entries inside start..end are flagged
        /// WarteListe, with tariff description and booking note from any booking of that course.
        /// The table has no Nachholer column.
        /// </summary>
        public static DataTable dtMapDistinctTeilnehmerOhneTeamleiterMitDatumMitStornos
           (Guid guid, DateTime start, DateTime end, Session ses)
        {
            DataTable dtBack = new DataTable();

            if (dtBack.Columns.Contains("GuidKursID") == false)
            {
                dtBack.Columns.Add("GuidKursID", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Anrede", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Nachname", System.Type.GetType("System.String"));
                dtBack.Columns.Add("GroupIndex", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Vorname", System.Type.GetType("System.String"));
                dtBack.Columns.Add("WarteListe", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Teamleiter", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Teilnehmer", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Assistent", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("Unentschlossen", System.Type.GetType("System.Boolean"));
                dtBack.Columns.Add("TNID", System.Type.GetType("System.Int32"));
                // Kursinfo
                dtBack.Columns.Add("Description", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Buchungsvermerk", System.Type.GetType("System.String"));
                dtBack.Columns.Add("Birthday", System.Type.GetType("System.DateTime"));
                dtBack.Columns.Add("Reference", System.Type.GetType("System.String"));
            }

            // Here start is used as given; DateTime.MinValue is not replaced as in the two methods
            // above.
            DevExpress.Xpo.XPQuery<tblNMKurseTeilnehmer> xpq = new XPQuery<tblNMKurseTeilnehmer>(ses);
            DevExpress.Xpo.XPQuery<tblTarifeTeilnehmer> _xpaTT = new XPQuery<tblTarifeTeilnehmer>(ses);

            // Only WarteListe entries match. Nachholer is not projected, so Distinct merges
            // entries that differ only in that flag.
            var tmpListe = xpq.Where(c => c.GuidIDKurs == guid &&
                                       c.RefIDtblKursTimeline.StartTime >= start && c.RefIDtblKursTimeline.EndTime <= end &&
                                       (c.WarteListe == true)).
                          Select(c => new
                          {
                              RefIDtblTeilnehmer = c.RefIDtblTeilnehmer,
                              Teilnehmer = c.Teilnehmer,
                              Teamleiter = c.Teamleiter,
                              Unentschlossen = c.Unentschlossen,
                              WarteListe = c.WarteListe,
                              Assistent = c.Assistent
                          }).Distinct();

            var objWithItems = _xpaTT.Where(c => c.GuidIDFromCourse.GuidKursID == guid);

            foreach (var tn in tmpListe)
            {
                try
                {
                    DataRow dr = dtBack.NewRow();
                    tblTarifeTeilnehmer o2 = objWithItems.AsEnumerable().Where(t => t.RefIDTeilnehmer.TNID == tn.RefIDtblTeilnehmer.TNID).
                        FirstOrDefault();

                    dr["GuidKursID"] = guid;
                    dr["Anrede"] = tn.RefIDtblTeilnehmer.Anrede;
                    dr["Nachname"] = tn.RefIDtblTeilnehmer.Nachname;
                    dr["Vorname"] = tn.RefIDtblTeilnehmer.Vorname;
                    dr["Teamleiter"] = tn.Teamleiter;
                    // Written as a constant because the query admits only rows with WarteListe
                    // true.
                    dr["WarteListe"] = true;
                    dr["Teilnehmer"] = tn.Teilnehmer;
                    dr["Assistent"] = tn.Assistent;
                    dr["Unentschlossen"] = tn.Unentschlossen;
                    dr["TNID"] = tn.RefIDtblTeilnehmer.TNID;
                    dr["Birthday"] = tn.RefIDtblTeilnehmer.Birthday;
                    // Kursinfo hinzufügen
                    if (o2 != null)
                    {
                        dr["Description"] = o2.RefIDToTarif.Description;
                        dr["Buchungsvermerk"] = o2.Buchungsvermerk;
                    }
                    else
                    {
                        dr["Description"] = string.Empty;
                        dr["Buchungsvermerk"] = string.Empty;
                    }

                    try { dr["Reference"] = tn.RefIDtblTeilnehmer.Reference; } catch { dr["Reference"] = 0; }
                    try { dr["GroupIndex"] = tn.RefIDtblTeilnehmer.GroupIndex; } catch { dr["GroupIndex"] = 0; }
                    dtBack.Rows.Add(dr);
                }
                catch { }
            }

            return dtBack;
        }

        /// <summary>
        /// Prepares a participant list for display by mutating each item in place. A null input
        /// yields a new empty list.
        /// </summary>
        public static List<DataRepresentationParticipantslist>
            dtDistinctTeilnehmerConvert(List<DataRepresentationParticipantslist> _dt)
        {
            if (_dt == null)
                return new List<DataRepresentationParticipantslist>();

            // Numbering follows list order and starts at 1; for three items Nr becomes 1, 2 and 3,
            // so callers must sort before calling if Nr should reflect an order.
            int _nr = 1;
            foreach (DataRepresentationParticipantslist item in _dt)
            {
                item.Nr = _nr;
                _nr++;
                // The short-named properties get copies of the full-named flags and the booking
                // note. Later changes to the originals are not mirrored.
                item.Leiter = item.Teamleiter;
                item.Nachholer1 = item.Nachholer;
                item.Teil = item.Teilnehmer;
                item.Assi = item.Assistent;
                item.Int = item.Unentschlossen;
                item.Warten = item.WarteListe;
                item.BestaetigungBrief1 = item.BestaetigungBrief;
                item.Vermerk = item.Buchungsvermerk;
                try
                {
                    // Gender comes from the central cached participant collection looked up by
                    // TNID. Any exception during lookup or property access sets Geschlecht to
                    // "männlich" instead of failing the list.
                    tblTeilnehmer _tblTeilnehmer = centralTempDataStore.Instance().xpTeilnehmerIntern.Lookup(item.TNID);
                    item.Geschlecht = _tblTeilnehmer.Gender;
                }
                catch { item.Geschlecht = "männlich"; }
            }

            // The same list instance that came in is returned, now modified.
            return _dt;
        }

        /// <summary>
        /// Forwards to the session overload using XpoDefault.Session.
        /// </summary>
        public static DataTable dtMapKursleiterKurse()
        {
            return dtMapKursleiterKurse(XpoDefault.Session);
        }

        /// <summary>
        /// Always returns null whatever session is passed, so callers receive no table.
        /// </summary>
        public static DataTable dtMapKursleiterKurse(Session ses)
        {
            return null;
        }
    }
}
