/*
 * Builds two in-memory DataTables from XPO data, each created fresh on every call. The first
 * copies the rows of the result of getQryAnsprechpartnerKursort for one id into fixed typed
 * columns by position, turning nulls into 0 or an empty string. The second loads every
 * course-participant link flagged as team leader or assistant and looks up a personal hourly rate
 * for each person and the rates of the course's pool. For each role it keeps the higher of the two
 * rates, then picks the rate that matches the person's role.
 */
using DevExpress.Data.Filtering;
using DevExpress.Utils.Html.Internal;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using K3Core;
using DevExpress.XtraTreeList.ViewInfo;
using System.Security.Cryptography;


namespace K3Daten
{
    public static partial class procHelper
    {
        /// <summary>
        /// Returns one DataTable row per row of the first result set from
        /// getQryAnsprechpartnerKursort for the given id, using the given session.
        /// </summary>
        public static DataTable dtMapQryAnsprechpartnerKursort(int id, Session ses)
        {
            DataTable dtReturn = new DataTable();

            // The table was just created, so this check always passes and the eight columns are
            // always added.
            if (!dtReturn.Columns.Contains("KursStandortID"))
            {
                dtReturn.Columns.Add("KursStandortID", typeof(int));
                dtReturn.Columns.Add("Standortname", typeof(string));
                dtReturn.Columns.Add("Anrede", typeof(string));
                dtReturn.Columns.Add("Vorname", typeof(string));
                dtReturn.Columns.Add("Nachname", typeof(string));
                dtReturn.Columns.Add("MultiplikatorBeschreibung", typeof(string));
                dtReturn.Columns.Add("TNID", typeof(int));
                dtReturn.Columns.Add("AutoIDNMStandortAnsprechpartner", typeof(int));
            }

            var cQry = getQryAnsprechpartnerKursort(ses, id);

            // Values are copied by position, so the column order above must match the order of the
            // query's result columns.
            foreach (var row in cQry.ResultSet[0].Rows)
            {
                DataRow dataRow = dtReturn.NewRow();

                // Integer columns go through ToString and Convert.ToInt32, so "42" becomes 42,
                // while a non-numeric value throws a FormatException. A null becomes 0.
                if (row.Values[0] != null)
                    dataRow[0] = Convert.ToInt32(row.Values[0].ToString());
                else
                    dataRow[0] = 0;

                // Text columns turn a null into an empty string, so the table never holds DBNull
                // in these positions.
                if (row.Values[1] != null)
                    dataRow[1] = row.Values[1].ToString();
                else
                    dataRow[1] = string.Empty;

                if (row.Values[2] != null)
                    dataRow[2] = row.Values[2].ToString();
                else
                    dataRow[2] = string.Empty;

                if (row.Values[3] != null)
                    dataRow[3] = row.Values[3].ToString();
                else
                    dataRow[3] = string.Empty;

                if (row.Values[4] != null)
                    dataRow[4] = row.Values[4].ToString();
                else
                    dataRow[4] = string.Empty;


                if (row.Values[5] != null)
                    dataRow[5] = row.Values[5].ToString();
                else
                    dataRow[5] = string.Empty;


                if (row.Values[6] != null)
                    dataRow[6] = Convert.ToInt32(row.Values[6].ToString());
                else
                    dataRow[6] = 0;

                if (row.Values[7] != null)
                    dataRow[7] = Convert.ToInt32(row.Values[7].ToString());
                else
                    dataRow[7] = 0;


                dtReturn.Rows.Add(dataRow);
            }
            return dtReturn;
        }
        /// <summary>
        /// Same as the overload below, run against XpoDefault.Session.
        /// </summary>
        public static DataTable dtMapTeamleiterAbrechnung()
        {
            return dtMapTeamleiterAbrechnung(XpoDefault.Session);
        }
        /// <summary>
        /// Returns one row per team-leader or assistant course-participant link, with the hourly
        /// rate already resolved for billing.
        /// </summary>
        public static DataTable dtMapTeamleiterAbrechnung(Session ses)
        {
            var dtReturn = new DataTable();

            // The table is new here, so the columns are always added. Krankheitstext is never
            // filled below and stays DBNull.
            if (!dtReturn.Columns.Contains("Anwesend"))
            {
                dtReturn.Columns.Add("Anwesend", typeof(bool));
                dtReturn.Columns.Add("Kursnummer", typeof(string));
                dtReturn.Columns.Add("Kursname", typeof(string));
                dtReturn.Columns.Add("StartTime", typeof(DateTime));

                dtReturn.Columns.Add("Vorname", typeof(string));
                dtReturn.Columns.Add("Nachname", typeof(string));

                dtReturn.Columns.Add("Teamleiter", typeof(bool));
                dtReturn.Columns.Add("Assistent", typeof(bool));

                dtReturn.Columns.Add("TNID", typeof(int));
                dtReturn.Columns.Add("InAbrechnungEingetragen", typeof(bool));


                dtReturn.Columns.Add("AutoIDNMKursTeilnehmer", typeof(int));
                dtReturn.Columns.Add("AutoIDKursDates", typeof(int));
                dtReturn.Columns.Add("StundensatzTeamleiter", typeof(decimal));
                dtReturn.Columns.Add("StundensatzAssistent", typeof(decimal));
                dtReturn.Columns.Add("Stundensatz", typeof(decimal));
                dtReturn.Columns.Add("boolAnwesend", typeof(bool));
                dtReturn.Columns.Add("boolInAbrechnungEingetragen", typeof(bool));
                dtReturn.Columns.Add("boolTeamleiter", typeof(bool));
                dtReturn.Columns.Add("boolAssistent", typeof(bool));
                dtReturn.Columns.Add("Zuschlaege", typeof(decimal));
                dtReturn.Columns.Add("Krankheitstext", typeof(string));
            }

            // Loads the whole course pool into a dictionary keyed by IDKursPool, so each row below
            // can look up its pool's rates without another query. ToDictionary throws if two pool
            // records share an IDKursPool.
            XPQuery<tblKursPool> gParController = new XPQuery<tblKursPool>(ses);
            var qryKursPool = from c in gParController
                              select c;
            Dictionary<int, tblKursPool> dictKursPool = qryKursPool.ToDictionary(x => x.IDKursPool);

            XPQuery<tblNMKurseTeilnehmer> gParController2 = new XPQuery<tblNMKurseTeilnehmer>(ses);
            // Keeps links where either role flag is set, including links where both are set.
            var qryNMKursTeilnehmer = from c in gParController2
                                      where c.Teamleiter == true | c.Assistent == true
                                      select new
                                      {
                                          c.Anwesend,
                                          c.RefIDtblKursTimeline.Kursnummer,
                                          c.RefIDtblKursTimeline.DisplayedKursName,
                                          c.RefIDtblKursTimeline.StartTime,
                                          c.RefIDtblKursTimeline.KursIDReftblKursPool.TeamleaderHonorarJeStunde,
                                          c.RefIDtblKursTimeline.KursIDReftblKursPool.AssistentenHonorarJeStunde,
                                          c.RefIDtblTeilnehmer.Vorname,
                                          c.RefIDtblTeilnehmer.Nachname,
                                          c.RefIDtblTeilnehmer.TNID,
                                          c.Teamleiter,
                                          c.Assistent,
                                          c.InAbrechnungEingetragen,
                                          c.AutoIDNMKursTeilnehmer,
                                          c.RefIDtblKursTimeline.AutoIDKursDates,
                                          c.RefIDtblKursTimeline.KursIDReftblKursPool.IDKursPool,
                                      };

            var xyzList = qryNMKursTeilnehmer.ToList();
            // The distinct participant IDs limit the debtor/creditor query to people who actually
            // appear in the list.
            var xyzIDList = xyzList.Select(c => c.TNID).Distinct();

            var qryDebiKrediManagement = from c in new XPQuery<tblDebitorenKreditorenManagement>(ses)
                                         where xyzIDList.Contains(c.RefTotblTeilnehmerDeKr.TNID)
                                         select new
                                         {
                                             c.RefTotblTeilnehmerDeKr.TNID,
                                             c.AssistentenHonorarJeStunde,
                                             c.TeamleaderHonorarJeStunde
                                         };
            var xyz2List = qryDebiKrediManagement.ToList();

            foreach (var row in xyzList)
            {
                DataRow dataRow = dtReturn.NewRow();

                decimal decTL = 0;
                decimal decAS = 0;

                // Only the first matching debtor/creditor record per person is used. If none
                // exists, both personal rates stay 0, and the pool rates win unless those are
                // negative.
                var hRates = xyz2List.Where(c => c.TNID == row.TNID).FirstOrDefault();

                if (hRates != null)
                {
                    decTL = hRates.TeamleaderHonorarJeStunde;
                    decAS = hRates.AssistentenHonorarJeStunde;
                }

                // The indexer throws KeyNotFoundException if the link's pool ID is not among the
                // loaded pools.
                tblKursPool gTBL1 = dictKursPool[row.IDKursPool];

                decimal decTLK = gTBL1.TeamleaderHonorarJeStunde;
                decimal decASK = gTBL1.AssistentenHonorarJeStunde;


                dataRow["Anwesend"] = row.Anwesend;
                dataRow["Kursnummer"] = row.Kursnummer;
                dataRow["Kursname"] = row.DisplayedKursName;
                dataRow["StartTime"] = row.StartTime;
                dataRow["Vorname"] = row.Vorname;
                dataRow["Nachname"] = row.Nachname;
                dataRow["Teamleiter"] = row.Teamleiter;
                dataRow["Assistent"] = row.Assistent;
                dataRow["TNID"] = row.TNID;
                dataRow["InAbrechnungEingetragen"] = row.InAbrechnungEingetragen;
                dataRow["AutoIDNMKursTeilnehmer"] = row.AutoIDNMKursTeilnehmer;
                dataRow["AutoIDKursDates"] = row.AutoIDKursDates;

                // The higher of the personal and pool team-leader rate is stored. For example,
                // personal 30 and pool 25 give 30, and personal 20 and pool 25 give 25. On a tie
                // the pool value is stored, which is the same number.
                if (decTL > decTLK)
                    dataRow["StundensatzTeamleiter"] = decTL;
                else
                    dataRow["StundensatzTeamleiter"] = decTLK;

                // The same max rule applies to the assistant rate.
                if (decAS > decASK)
                    dataRow["StundensatzAssistent"] = decAS;
                else
                    dataRow["StundensatzAssistent"] = decASK;

                // If both flags are set, the team-leader rate takes precedence as the effective
                // Stundensatz.
                if (row.Teamleiter)
                    dataRow["Stundensatz"] = dataRow["StundensatzTeamleiter"];
                else
                    dataRow["Stundensatz"] = dataRow["StundensatzAssistent"];

                // These bool columns mirror the role flags of the query row.
                if (row.Teamleiter)
                    dataRow["boolTeamleiter"] = true;
                else
                    dataRow["boolTeamleiter"] = false;

                if (row.Assistent)
                    dataRow["boolAssistent"] = true;
                else
                    dataRow["boolAssistent"] = false;


                dataRow["Anwesend"] = row.Anwesend;
                // The bool-prefixed columns duplicate Anwesend and InAbrechnungEingetragen under
                // separate names.
                dataRow["boolAnwesend"] = row.Anwesend;
                dataRow["boolInAbrechnungEingetragen"] = row.InAbrechnungEingetragen;
                // Surcharges start at 0. Nothing in this method computes them.
                dataRow["Zuschlaege"] = 0;

                dtReturn.Rows.Add(dataRow);
            }
            // The rows come out in the order the participant query returned them. No sorting is
            // applied here.
            return dtReturn;
        }
    }
}
