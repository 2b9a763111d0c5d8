/*
 * Keeps per-rate VAT summary tables as DataTables, turns XML strings into discount-card and
 * extra-cost tables, writes replication and project-state records, copies generated documents to a
 * participant's superior, and creates or updates participant addresses. The VAT methods find a row
 * by rate in the columns UST, NettoBetrag, USTBetrag and BruttoBetrag, add or subtract a net
 * amount, and recompute tax and gross through BruttoNetto; getUmsatzsteuerComplete then sums the
 * tax column. The address methods share the static fields strasse and hausnummer with getStreet,
 * so hausnummer must be read right after getStreet runs. Numbers stored as text are read by
 * turning commas into dots and parsing with the invariant culture.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using DevExpress.Xpo;
using K3.classes;
using static K3Daten.ProjectInformationStates;
using DevExpress.Data.Filtering;
using System.Globalization;
using KursOrganizer.classes;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
	{
        /// <summary>
        /// Adds (add true) or subtracts Netto at rate UST and returns the same DataTable instance,
        /// changed in place. The rate is normalised first: values below 1 are read as fractions and
        /// scaled by 100, and values above 100 are divided by 100, so 0.19, 19 and 1900 all become
        /// 19. Only the first row with a matching rate is changed, and a new row is appended when
        /// no row matches.
        /// </summary>
        public static DataTable addRowdtUmsatzsteuer(DataTable dtOriginal, decimal Netto, decimal UST, bool add,tblCashTermine cash = null)
		{
            // A zero net amount leaves the table untouched unless the ErlaubeNULLRechnungen
            // setting allows zero invoices.
            if (Netto == 0 && !publicProperties.Instance().PropertiesClass.ErlaubeNULLRechnungen) return dtOriginal;
			// The rate goes through text with commas turned into dots and an invariant parse, so
			// its value does not depend on the current culture's decimal separator.
			string ustReplaced = UST.ToString().Replace(",", ".");
			UST = Convert.ToDecimal(ustReplaced, System.Globalization.CultureInfo.InvariantCulture);

            // Order matters here: a fraction such as 0.2 becomes 20 and is not touched by the next
            // line, and a rate of 0 stays 0.
            if (UST < 1) UST = UST * 100;
			if (UST > 100) UST = UST / 100;

            bool gefunden = false;

			if (add)
			{
				// Each row's stored rate is compared twice, once parsed with the current culture
				// and once with commas turned into dots and parsed invariantly, so a rate stored
				// with either separator matches.
				foreach (DataRow dt in dtOriginal.Rows)
				{
                    string strUST = dt["UST"].ToString();
					strUST = strUST.Replace(",", ".");
					decimal dec = Convert.ToDecimal(strUST, System.Globalization.CultureInfo.InvariantCulture);
                    if (Convert.ToDecimal(dt["UST"].ToString()) == UST || dec == UST)
					{
                        gefunden = true;
                        string strNetto = dt["NettoBetrag"].ToString().Replace(",", ".");

                        decimal nettoVorher = Convert.ToDecimal(strNetto, System.Globalization.CultureInfo.InvariantCulture);

                        // Net accumulates, while the tax below is recomputed from the whole new
                        // net rather than added per call.
                        dt["NettoBetrag"] = nettoVorher + Netto;

						decimal aktuellNetto = Convert.ToDecimal(dt["NettoBetrag"].ToString(), System.Globalization.CultureInfo.InvariantCulture);

						// Tax comes from BruttoNetto for the accumulated net; for example, a
						// stored net of 100 plus 50 gives the tax of 150. A zero rate then forces
						// the tax to 0.
						dt["USTBetrag"] = BruttoNetto.getCalculatedUmsatzsteuerValue(nettoVorher + Netto,UST, publicProperties.Instance().PropertiesClass);
                        if(UST == 0) dt["USTBetrag"] = 0;



                        decimal calcBrutto = Math.Round(BruttoNetto.getCalculatedBruttoValue(Netto, UST, publicProperties.Instance().PropertiesClass), 4);

						decimal dif = 0;
						if(cash != null)
						{
							dif = Math.Abs(cash.CashBetrag - calcBrutto);
						}

                        string strBrutto = dt["BruttoBetrag"].ToString().Replace(",", ".");
                        decimal bruttoVorher = Convert.ToDecimal(strBrutto, System.Globalization.CultureInfo.InvariantCulture);

                        // Gross, unlike tax, is accumulated: only this call's gross, rounded to 4
                        // decimals, is added to the stored gross. The row's gross is therefore the
                        // sum of per-call rounded values and can differ from the gross of the
                        // accumulated net.
                        dt["BruttoBetrag"] = Math.Round(BruttoNetto.getCalculatedBruttoValue(Netto,UST, publicProperties.Instance().PropertiesClass),4) + bruttoVorher;

                        // The loop stops at the first matching row, so any later row with the same
                        // rate is never updated.
                        break;
					}
				}
	            if(!gefunden)
	            {
	                DataRow dr = dtOriginal.NewRow();
	                dr["UST"] = UST;
	                dr["NettoBetrag"] = Netto;
					// For a zero rate Netto is cleared, so the tax is computed on 0, while nett1
					// keeps the original net for the gross; the net column was already set from
					// the original value.
					decimal nett1 = Netto; if (UST == 0) Netto = 0;
					dr["USTBetrag"] = BruttoNetto.getCalculatedUmsatzsteuerValue(Netto, UST, publicProperties.Instance().PropertiesClass);

					decimal calcBrutto = Math.Round(BruttoNetto.getCalculatedBruttoValue(nett1, UST, publicProperties.Instance().PropertiesClass),4);
					decimal dif1 = 0;
					if (cash != null)
					{
						dif1 = Math.Abs(cash.CashBetrag - calcBrutto);
					}
					// The new row's gross is the rounded gross of this single amount.
					dr["BruttoBetrag"] = calcBrutto;
					dtOriginal.Rows.Add(dr);
				}
			}
            else

			{
                // On subtraction, rows are matched only by the current-culture parse of the stored
                // rate.
                foreach (DataRow dt in dtOriginal.Rows)
				{
					if (Convert.ToDecimal(dt["UST"].ToString()) == UST)
					{
                        gefunden = true;
                        string strNetto = dt["NettoBetrag"].ToString().Replace(",", ".");

                        decimal nettoVorher = Convert.ToDecimal(strNetto, System.Globalization.CultureInfo.InvariantCulture);

                        // On this path net, tax and gross are all recomputed from the remaining
                        // net; for example, 150 minus 50 leaves 100 and the gross of 100. This
                        // gross is not rounded here.
                        dt["NettoBetrag"] = nettoVorher - Netto;


                        decimal aktuellNetto = 0;
                        string strAktNetto = dt["NettoBetrag"].ToString().Replace(",", ".");
                        aktuellNetto = Convert.ToDecimal(strAktNetto, System.Globalization.CultureInfo.InvariantCulture);

                        dt["USTBetrag"] = UST == 0 ? 0 : BruttoNetto.getCalculatedUmsatzsteuerValue(nettoVorher - Netto, UST, publicProperties.Instance().PropertiesClass);

                        dt["BruttoBetrag"] = BruttoNetto.getCalculatedBruttoValue(nettoVorher - Netto, UST, publicProperties.Instance().PropertiesClass);
						break;
					}					
				}
				// When no row has this rate, the amount is recorded as a negative net, with tax
				// and gross computed from that negative value.
				if (!gefunden)
				{
					DataRow dr = dtOriginal.NewRow();
					dr["UST"] = UST;
					dr["NettoBetrag"] = -Netto;
					dr["USTBetrag"] = BruttoNetto.getCalculatedUmsatzsteuerValue(-Netto, UST, publicProperties.Instance().PropertiesClass);
					dr["BruttoBetrag"] = BruttoNetto.getCalculatedBruttoValue(Convert.ToDecimal(dr["NettoBetrag"].ToString()), UST, publicProperties.Instance().PropertiesClass);
					dtOriginal.Rows.Add(dr);
				}
			}
			return dtOriginal;
		}

		/// <summary>
		/// Matches and accumulates rows the same way as addRowdtUmsatzsteuer, with these
		/// differences: a zero net is never skipped, and rates below 1 are not scaled, so 0.19
		/// stays 0.19 and only matches rows stored as 0.19. Gross is rounded to 2 decimals instead
		/// of 4, and on subtraction a zero rate does not force the tax to 0.
		/// </summary>
		public static DataTable addRowdtUmsatzsteuerBMD(DataTable dtOriginal, decimal Netto, decimal UST, bool add,tblCashTermine cash = null)
		{
			string ustReplaced = UST.ToString().Replace(",", ".");
			UST = Convert.ToDecimal(ustReplaced, System.Globalization.CultureInfo.InvariantCulture);
			// Only rates above 100 are rescaled here; for example, 1900 becomes 19.
			if (UST > 100) UST = UST / 100;

			bool gefunden = false;

			if (add)
			{
				foreach (DataRow dt in dtOriginal.Rows)
				{
					string strUST = dt["UST"].ToString();
					strUST = strUST.Replace(",", ".");
					decimal dec = Convert.ToDecimal(strUST, System.Globalization.CultureInfo.InvariantCulture);
					if (Convert.ToDecimal(dt["UST"].ToString()) == UST || dec == UST)
					{
						gefunden = true;
						string strNetto = dt["NettoBetrag"].ToString().Replace(",", ".");

						decimal nettoVorher = Convert.ToDecimal(strNetto, System.Globalization.CultureInfo.InvariantCulture);

						dt["NettoBetrag"] = nettoVorher + Netto;



                        decimal aktuellNetto = Convert.ToDecimal(dt["NettoBetrag"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        dt["USTBetrag"] = BruttoNetto.getCalculatedUmsatzsteuerValue(nettoVorher + Netto, UST,publicProperties.Instance().PropertiesClass);
                        if (UST == 0) dt["USTBetrag"] = 0;

                        decimal calcBrutto = Math.Round(BruttoNetto.getCalculatedBruttoValue(Netto, UST, publicProperties.Instance().PropertiesClass), 2);

                        decimal dif = 0;
                        if (cash != null)
                        {
                            dif = Math.Abs(cash.CashBetrag - calcBrutto);
                        }

						string strBrutto = dt["BruttoBetrag"].ToString().Replace(",", ".");
						decimal bruttoVorher = Convert.ToDecimal(strBrutto, System.Globalization.CultureInfo.InvariantCulture);

                        // This call's gross is rounded to 2 decimals before it is added to the
                        // stored gross.
                        dt["BruttoBetrag"] = Math.Round(BruttoNetto.getCalculatedBruttoValue(Netto, UST, publicProperties.Instance().PropertiesClass), 2) + bruttoVorher;
                        break;
					}
				}
				if (!gefunden)
				{
					DataRow dr = dtOriginal.NewRow();
					dr["UST"] = UST;
					dr["NettoBetrag"] = Netto;
					// As in addRowdtUmsatzsteuer, a zero rate computes the tax on 0, while the
					// gross uses the original net held in nett1.
					decimal nett1 = Netto; if (UST == 0) Netto = 0;
					dr["USTBetrag"] = BruttoNetto.getCalculatedUmsatzsteuerValue(Netto, UST, publicProperties.Instance().PropertiesClass);

					decimal calcBrutto = Math.Round(BruttoNetto.getCalculatedBruttoValue(nett1, UST, publicProperties.Instance().PropertiesClass), 2);
					decimal dif1 = 0;
					if (cash != null)
					{
						dif1 = Math.Abs(cash.CashBetrag - calcBrutto);
					}
					dr["BruttoBetrag"] = calcBrutto;
					dtOriginal.Rows.Add(dr);
				}
			}
			else

			{
				// Matching again uses only the current-culture parse; net, tax and gross are
				// recomputed from the remaining net.
				foreach (DataRow dt in dtOriginal.Rows)
				{
					if (Convert.ToDecimal(dt["UST"].ToString()) == UST)
					{
						gefunden = true;
						string strNetto = dt["NettoBetrag"].ToString().Replace(",", ".");

						decimal nettoVorher = Convert.ToDecimal(strNetto, System.Globalization.CultureInfo.InvariantCulture);

						dt["NettoBetrag"] = nettoVorher - Netto;


						decimal aktuellNetto = 0;
						string strAktNetto = dt["NettoBetrag"].ToString().Replace(",", ".");
						aktuellNetto = Convert.ToDecimal(strAktNetto, System.Globalization.CultureInfo.InvariantCulture);

						// This path has no zero-rate override, so the tax is whatever BruttoNetto
						// returns for rate 0.
						dt["USTBetrag"] = BruttoNetto.getCalculatedUmsatzsteuerValue(nettoVorher - Netto, UST,publicProperties.Instance().PropertiesClass);

						dt["BruttoBetrag"] = BruttoNetto.getCalculatedBruttoValue(nettoVorher - Netto, UST,publicProperties.Instance().PropertiesClass);
						break;
					}
				}
				// For a rate with no matching row, a row with a negative net is appended.
				if (!gefunden)
				{
					DataRow dr = dtOriginal.NewRow();
					dr["UST"] = UST;
					dr["NettoBetrag"] = -Netto;
					dr["USTBetrag"] = BruttoNetto.getCalculatedUmsatzsteuerValue(-Netto, UST,  publicProperties.Instance().PropertiesClass);
					dr["BruttoBetrag"] = BruttoNetto.getCalculatedBruttoValue(Convert.ToDecimal(dr["NettoBetrag"].ToString()), UST,  publicProperties.Instance().PropertiesClass);
					dtOriginal.Rows.Add(dr);
				}
			}
			return dtOriginal;
		}


		/// <summary>
		/// Sums the USTBetrag column over all rows, turning commas into dots and parsing
		/// invariantly; an empty table gives 0.
		/// </summary>
		public static decimal getUmsatzsteuerComplete(DataTable dtOriginal)
		{
			decimal retUst = 0;

			foreach (DataRow dt in dtOriginal.Rows)
			{
				decimal interimUST = Convert.ToDecimal(dt["USTBetrag"].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
				retUst = retUst + interimUST;
			}
			return retUst;
		}

        /// <summary>
        /// Rounds the fractional part of val to 4 decimals, away from zero, and adds it back to the
        /// integer floor. Example: 12.34567 has floor 12 and fraction 0.34567, which rounds to
        /// 0.3457, giving 12.3457. For negative values the floor is the next lower integer, so
        /// -1.23456 splits into -2 and 0.76544 and yields -1.2346, and a midpoint such as -1.00005
        /// rounds its fraction 0.99995 up to 1, giving -1.0000.
        /// </summary>
        public static decimal checkForRoundedValue(decimal val)
        {
            decimal p1 = Decimal.Floor(val);
            decimal p2 = decimal.Subtract(val, p1);
            decimal p3 = Math.Round(p2, 4, MidpointRounding.AwayFromZero);
            // When the fraction already has at most 4 decimals, val is returned unchanged.
            if (p3 != p2) p1 = decimal.Add(p1, p3);
            else p1 = val;
            return p1;
        }

		/// <summary>
		/// Returns all digit groups of the input joined together, with every other character
		/// dropped; for example, "Weg_12a/3" gives "123" and an empty string gives an empty string.
		/// The input must not be null. The method also clears the shared strasse field.
		/// </summary>
		public static string getNumbers(string _string)
		{
			_string = _string.Replace("_", " ");
			string retVal = "0";
			strasse = string.Empty;
			string goodString = string.Empty;
			string[] intsFromString = System.Text.RegularExpressions.Regex.Split(_string, @"\D+");

			foreach (string value in intsFromString)
			{

				goodString += value;
			}

			return goodString.ToString();
		}


        /// <summary>
        /// Reads the discount-card XML into its first DataTable and converts column 1 of each row
        /// to a decimal. If reading fails or the XML holds no table, the error is swallowed and an
        /// empty table is returned, so callers see no rows instead of an exception.
        /// </summary>
        public static DataTable getRabattkartenTabelleFromString(string RabattkartenTabellenString)
        {
            DataTable dt = new DataTable() { Locale = System.Globalization.CultureInfo.InvariantCulture };
            DataSet ds = new DataSet();
            try
            {
                StringReader xmlSR = new StringReader(RabattkartenTabellenString);
                ds.ReadXml(xmlSR);
                // A successful read replaces the table built above, so the invariant Locale only
                // applies to the empty fallback.
                dt = ds.Tables[0];
            }
            catch
            { }
            // This conversion runs outside the try, so a value in column 1 that is not a number
            // still throws to the caller.
            foreach (DataRow dr in dt.Rows)
            {
                dr[1] = Convert.ToDecimal(dr[1].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }
            return dt;
        }


         /// <summary>
         /// Reads the extra-cost XML and normalises it: it makes sure an anzahlMinus1 column
         /// exists, rebuilds Selected and anzahlMinus1 as bool columns, and converts columns 1 to 4
         /// to decimals. Any exception in these steps, including a value that is not a number,
         /// replaces the result with a new table from createExtraKostenTabelle.
         /// </summary>
         public static DataTable getExtraKostenTabelleFromString(string ExtraKostenTabelle)
         {
             DataTable dt = new DataTable(){Locale = System.Globalization.CultureInfo.InvariantCulture}; 

             DataSet ds = new DataSet();
             try
             {
                 StringReader xmlSR = new StringReader(ExtraKostenTabelle);
                 ds.ReadXml(xmlSR);
                 dt = ds.Tables[0];
                 // XML without anzahlMinus1 gets the column, which is false for the rows already
                 // read.
                 if (!dt.Columns.Contains("anzahlMinus1"))
                 {
                     DataColumn dc = new DataColumn
                     {
                         Caption = "anzahlMinus1",
                         ColumnName = "anzahlMinus1",
                         DataType = System.Type.GetType("System.Boolean"),
                         DefaultValue = false
                     };
                     dt.Columns.Add(dc);
                 }

                 // XML read without a schema gives text columns, so the value is copied into a
                 // temporary bool column by checking for "true" case-insensitively. The original
                 // column is then dropped and re-added as bool, and the value is copied back. The
                 // rebuilt column ends up last in the column order.
                 if (dt.Columns.Contains("Selected"))
                 {
                     dt.Columns.Add("Selected1", typeof(bool));
                     foreach (DataRow dtr in dt.Rows)
                     {
                         if (dtr["Selected"].ToString().ToLower().Contains("true"))
                             dtr["Selected1"] = true;
                         else dtr["Selected1"] = false;
                     }
                     dt.Columns.Remove("Selected");
                     dt.Columns.Add("Selected", typeof(bool));
                     foreach (DataRow dtr in dt.Rows)
                     {
                         if (dtr["Selected1"].ToString().ToLower().Contains("true"))
                             dtr["Selected"] = true;
                         else dtr["Selected"] = false;
                     }
                     dt.Columns.Remove("Selected1");
                 }

                 // This check is always true, because the column was added above when missing, so
                 // anzahlMinus1 is always rebuilt as bool in the same way and also moves to the
                 // end.
                 if (dt.Columns.Contains("anzahlMinus1"))
                 {
                     dt.Columns.Add("anzahlMinus12", typeof(bool));
                     foreach (DataRow dtr in dt.Rows)
                     {
                         if (dtr["anzahlMinus1"].ToString().ToLower().Contains("true"))
                             dtr["anzahlMinus12"] = true;
                         else dtr["anzahlMinus12"] = false;
                     }
                     dt.Columns.Remove("anzahlMinus1");
                     dt.Columns.Add("anzahlMinus1", typeof(bool));
                     foreach (DataRow dtr in dt.Rows)
                     {
                         if (dtr["anzahlMinus12"].ToString().ToLower().Contains("true"))
                             dtr["anzahlMinus1"] = true;
                         else dtr["anzahlMinus1"] = false;
                     }
                     dt.Columns.Remove("anzahlMinus12");
                 }

                 // These are positional indexes: once both rebuilt columns have moved to the end,
                 // indexes 1 to 4 point at the remaining leading columns, which must hold numbers
                 // or the catch below replaces the whole table.
                 foreach (DataRow dr in dt.Rows)
                 {
                     dr[1] = Convert.ToDecimal(dr[1].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                     dr[2] = Convert.ToDecimal(dr[2].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                     dr[3] = Convert.ToDecimal(dr[3].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                     dr[4] = Convert.ToDecimal(dr[4].ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                 }
             }
             catch
             {
                 dt = createExtraKostenTabelle();
                 ExtraKostenTabelle = getStringFromExtraKostenTabelle(dt);
             }
             return dt;
         }

		/// <summary>
		/// Writes the table as XML text with DataTable.WriteXml and no inline schema, which is why
		/// the readers above restore column types themselves.
		/// </summary>
		public static string getStringFromExtraKostenTabelle(DataTable dtSheet)
		{
			string retVal;
			using (StringWriter sw = new StringWriter())
			{
				dtSheet.WriteXml(sw);
				retVal = sw.ToString();
			}
			return retVal;
		}


		/// <summary>
		/// Backing field for isWebformData; both are static, so one value is shared by every caller
		/// in the process.
		/// </summary>
		private static bool isWebformDate;
		public static bool isWebformData {
            get { return isWebformDate; }
			set { isWebformDate = value;}
        }


        /// <summary>
        /// Returns the participants whose ZusatzID appears as RefSegmentID on any relation where
        /// userID is the boss or the subordinate, with each segment ID counted once. Both filters
        /// run in memory over the collections, so every participant in the session is loaded.
        /// </summary>
        public static List<tblTeilnehmer> GetUserSegments(Session ses , string userID , XPCollection<tblTeilnehmerRelations> relations)
        {
            XPCollection<tblTeilnehmer> allSegments = new XPCollection<tblTeilnehmer>(ses);
            List<string> strSegments = relations.Where(c => c.RefBossGuid == userID || c.RefSubordinateGuid == userID).Select(c => c.RefSegmentID).Distinct().ToList();
            List<tblTeilnehmer> segments = allSegments.Where(t => strSegments.Contains(t.ZusatzID)).ToList();
            return segments;
        }

        /// <summary>
        /// Same as the overload above, but loads all relations from ses itself.
        /// </summary>
        public static List<tblTeilnehmer> GetUserSegments(Session ses, string userID)
        {
            XPCollection<tblTeilnehmerRelations> relations = new XPCollection<tblTeilnehmerRelations>(ses);
            XPCollection<tblTeilnehmer> allSegments = new XPCollection<tblTeilnehmer>(ses);
            List<string> strSegments = relations.Where(c => c.RefBossGuid == userID || c.RefSubordinateGuid == userID).Select(c => c.RefSegmentID).Distinct().ToList();
            List<tblTeilnehmer> segments = allSegments.Where(t => strSegments.Contains(t.ZusatzID)).ToList();
            return segments;
        }


        /// <summary>
        /// Writes an unprocessed ProjectInformationStates record for guid with the current local
        /// time and the fixed user "webuser"; nothing is written inside the replication
        /// environment.
        /// </summary>
        public static void setProjectInformationStates(propClass property, repStatus status, bool isWebData, string guid ,Session ses)
        {
            if (XPOExtensions.IsInReplicationEnviroment) return;
            ProjectInformationStates prState = new ProjectInformationStates(ses);
            prState.guidToUse = guid;
            prState.propertyClass = property;
            prState.Status = status;
            prState.timeStamp = DateTime.Now;
            prState.verarbeitet = false;
            prState.user = "webuser";
            prState.Save();
        }

        /// <summary>
        /// Writes an unprocessed replikationsStatus record through ses with the user "webuser".
        /// Unlike the overloads below, it does not check nutzeReplikation, so it writes whenever
        /// the code runs outside the replication environment.
        /// </summary>
        public static void setReplikationsEintraege(replikationsStatus.propClass property, replikationsStatus.repStatus status, string guid ,Session ses)
        {
            if (XPOExtensions.IsInReplicationEnviroment) return;
            replikationsStatus prState = new replikationsStatus(ses);
            prState.guidToUse = guid;
            prState.propertyClass = property;
            prState.Status = status;
            prState.timeStamp = DateTime.Now;
            prState.verarbeitet = false;
            prState.user = "webuser";
            prState.Save();
        }

		/// <summary>
		/// Runs setReplikationsEintraegeAsync on a thread-pool thread and completes once that call
		/// has saved.
		/// </summary>
		public static async Task setReplikationsEintraege(replikationsStatus.propClass property, replikationsStatus.repStatus status, string guid , object additionalInformation = null)
		{
			await Task.Run(() => setReplikationsEintraegeAsync(property, status, guid , additionalInformation));
		}

		/// <summary>
		/// Runs synchronously on the calling thread. It writes only outside the replication
		/// environment and when nutzeReplikation is on, and it creates the record in a fresh
		/// session from dbConnect, so it does not join any caller's session. The user field holds
		/// the logged-in user, followed by " + " and additionalInformation when that is given.
		/// </summary>
		public static void setReplikationsEintraegeAsync(replikationsStatus.propClass property, replikationsStatus.repStatus status, string guid, object additionalInformation = null)
		{
			if (XPOExtensions.IsInReplicationEnviroment) return;
			if (! globaleWerte.Instance().nutzeReplikation) return;
			replikationsStatus prState = new replikationsStatus(globaleWerte.Instance().dbConnect.GetNewSession());
			prState.guidToUse = guid;
			prState.propertyClass = property;
			prState.Status = status;
			prState.timeStamp = DateTime.Now;
			prState.verarbeitet = false;
            prState.user = login_helper.GetUser;
			if(additionalInformation != null)
			{
				prState.user = prState.user + " + " + (additionalInformation != null ? additionalInformation.ToString() : null);
			}
            prState.Save();

        }

        /// <summary>
        /// Writes the same record as setReplikationsEintraegeAsync but through the caller's ses, so
        /// it is persisted whenever that session persists its changes.
        /// </summary>
        public static void setReplikationsEintraege(replikationsStatus.propClass property, replikationsStatus.repStatus status, string guid, Session ses , object additionalInformation = null)
		{
			if (XPOExtensions.IsInReplicationEnviroment) return;
			if (!globaleWerte.Instance().nutzeReplikation) return;
            replikationsStatus prState = new replikationsStatus(ses);
            prState.guidToUse = guid;
            prState.propertyClass = property;
            prState.Status = status;
            prState.timeStamp = DateTime.Now;
            prState.verarbeitet = false;
            prState.user = login_helper.GetUser;
            if (additionalInformation != null)
            {
                prState.user = prState.user + " + " + (additionalInformation != null ? additionalInformation.ToString() : null);
            }
            prState.Save();

        }

		/// <summary>
		/// Runs SaveDokToSuperior on a thread-pool thread.
		/// </summary>
		public static async Task SaveDocToSuperior(centralGeneratedDocuments docToCopy)
		{
			await Task.Run(() => SaveDokToSuperior(docToCopy));
		}
		/// <summary>
		/// Copies a generated document to the participant's superior or parent, at most once per
		/// document name. The work runs in a new Session over the same data layer, so the
		/// participant is reloaded there by TNID and the copy does not touch the caller's session.
		/// </summary>
		public static void SaveDokToSuperior(centralGeneratedDocuments docToCopy)
		{
			if (docToCopy.RefTotblTeilnehmerGD != null)
			{
				Session ses = new Session(((PersistentBase)docToCopy).Session.DataLayer);
				tblTeilnehmer teil = ses.GetObjectByKey<tblTeilnehmer>(docToCopy.RefTotblTeilnehmerGD.TNID);
				tblTeilnehmer superior = teil.GetSuperiorOrParent();
				// Nothing is copied when there is no superior or when GetSuperiorOrParent returns
				// the participant itself.
				if (superior != null && superior.TNID != teil.TNID)
				{
					// An existing document with the same DocName on the superior stops the copy,
					// whatever its content.
					if (superior.TeilnehmerGeneratedDocuments.Where(x => x.DocName == docToCopy.DocName).Count() == 0)
					{
						// The new session is passed for both session arguments; the copy then gets
						// a new repGuid and is reassigned to the superior before it is saved.
						centralGeneratedDocuments cd = dbMaps.centralGeneratedDocumentsWriteNew(docToCopy , ses , ses ,true, true);
						if (cd != null)
						{
							cd.repGuid = getGuid();
							cd.RefTotblTeilnehmerGD = superior;
							cd.Save();
						}
                    }
				}
			}
		}

        /// <summary>
        /// Masks all but the last four characters with X; for example, "123456789" becomes
        /// "XXXXX6789". Input of exactly four characters comes back unchanged, and for shorter or
        /// null input the code throws inside the try, so the input itself is returned.
        /// </summary>
        public static string xIT(string input)
        {
            try
            {
            string x = string.Empty;
            int lenght = input.Length;

            for (int i = 0; i < lenght - 4; i++) x += "X";
            string y = input.Substring(lenght - 4, 4);
            return x + y;
            }
            catch { return input; }
        }

		/// <summary>
		/// Splits a street line into street and house number, stores both in the shared static
		/// fields strasse and hausnummer, and returns the street. Both fields are cleared first, so
		/// values from an earlier call never carry over.
		/// </summary>
		static string getStreet(string _street)
		{
			strasse = string.Empty;
			hausnummer = string.Empty;
			if (string.IsNullOrEmpty(_street)) return string.Empty;
			// The first digit group that parses as an int becomes the house number; for example,
			// "Lindenweg 7" splits into "" and "7", giving hausnummer "7" and the street
			// "Lindenweg " with its trailing space kept.
			string[] intsFromString = System.Text.RegularExpressions.Regex.Split(_street, @"\D+");

			foreach (string value1 in intsFromString)
			{
				int i;
				if (int.TryParse(value1, out i))
				{
					string retVal = i.ToString();
					hausnummer = retVal;
					// Every occurrence of the number text is removed, including inside other
					// numbers; for example, "Weg 1 Haus 12" gives number 1 and street "Weg  Haus
					// 2". Commas are stripped afterwards.
					strasse = _street.Replace(retVal, "");
					strasse = strasse.Replace(",", "");
					return strasse;
				}
			}
			// When no digit group fits an int, the whole input stays the street and hausnummer
			// stays empty.
			if (string.IsNullOrEmpty(strasse) && !string.IsNullOrEmpty(_street))
				strasse = _street;

			return strasse;
		}

		/// <summary>
		/// Adds a main address to newTeil in the participant's own session. Null inputs get fixed
		/// placeholder values and the country D. Street text is split into street and house number
		/// by getStreet, and a non-empty streetnumber replaces the parsed number.
		/// </summary>
		public static void setNewAdressData(string internationalSymbol, string postalCode, string location, string street , tblTeilnehmer newTeil , string streetnumber = "")
		{
			Session ses = ((PersistentBase)newTeil).Session;

			tblAdresse newAdr = new tblAdresse(ses);
			newAdr.Adressart = "Hauptadresse";
			if (internationalSymbol != null) newAdr.Landeskennzeichen = internationalSymbol;
			else newAdr.Landeskennzeichen = "D";
			if (postalCode == null) newAdr.PLZ = "xxxxx";
			else
            {
                // These country prefixes are removed wherever they occur in the text, not only at
                // the start.
                postalCode = postalCode.Replace("F-", "");
                postalCode = postalCode.Replace("FL-", "");
                postalCode = postalCode.Replace("A-", "");
                postalCode = postalCode.Replace("I-", "");
                newAdr.PLZ = postalCode;
            }
			if (location == null) newAdr.Ort = "xxx";
			else newAdr.Ort = location;
			if(street != null)
			{
				street = street.Replace("_", " ");
                newAdr.Strasse = getStreet(street);
                // Reads the hausnummer that getStreet set on the previous line; with a null street
                // the house number is left unset.
                newAdr.Hausnummer = hausnummer;
            }
			else newAdr.Strasse = "xx";

            if (!string.IsNullOrEmpty(streetnumber)) newAdr.Hausnummer = streetnumber;

			newAdr.repGuid = getGuid();
			newAdr.RefToTblTeilnehmerAd = newTeil;
			newAdr.Save();
		}

        /// <summary>
        /// Returns the addresses of participant tnid whose Adressart contains adrestype, or null
        /// instead of an empty sequence when there are none. The result is a deferred query, so it
        /// runs again each time it is enumerated.
        /// </summary>
        private static IEnumerable<tblAdresse> getAddressType(Int32 tnid, string adrestype, Session uow)
        {
		    XPQuery<tblAdresse> tblAdresses = new XPQuery<tblAdresse>(uow);

		    IEnumerable<tblAdresse> intern =
			    from p in tblAdresses
			    where (p.RefToTblTeilnehmerAd.TNID == tnid && p.Adressart.Contains(adrestype))
			    select p;

		    if (intern.Count() == 0)
			    return null;
		    else
			    return intern;
        }
        /// <summary>
        /// adressdata
        /// </summary>
        /// <param name="internationalSymbol"></param>
        /// <param name="postalCode"></param>
		/// <param name="houseNumber"></param>
		/// <param name="Adressart"></param>
		/// <param name="location"></param>
		/// <param name="street"></param>
		/// <param name="zusatzinfo"></param>
		/// <param name="newTeil"></param>
		public static void setNewAdressData(string internationalSymbol, string postalCode, string houseNumber,string Adressart ,string location, string street,string zusatzinfo, tblTeilnehmer newTeil)
        {
            // Counts the participant's addresses whose type contains Adressart, so the new address
            // can get a numbered type.
            Session ses = ((PersistentBase)newTeil).Session;

            tblAdresse newAdr = new tblAdresse(ses);
            int count = 0;

            IEnumerable<tblAdresse> tblAdress = getAddressType(newTeil.TNID,Adressart, ses);

            if (tblAdress != null)
            {
            count = tblAdress.Count();
            }
            else
            {
                count = 0;
            }


            // If Adressart already contains a bracket, the text before "(" gets "(count)";
            // otherwise "(count)" is added only when count is above 0. Example: with existing
            // "Lieferadresse" and "Lieferadresse(1)", Adressart "Lieferadresse" gives count 2 and
            // the type "Lieferadresse(2)". A blank Adressart falls back to "Hauptadresse".
            if (Adressart != null && Adressart.Trim().Length > 0)
            {
				if (Adressart.Contains("("))
				{
                    newAdr.Adressart = Adressart.Substring(0, Adressart.IndexOf("(")) + string.Format("({0})", count.ToString());
				}
				else
				{
                    if (count > 0)
                        newAdr.Adressart = Adressart + string.Format("({0})", count.ToString());
                    else
                        newAdr.Adressart = Adressart ;
				}
            }
            else
            {
                newAdr.Adressart = "Hauptadresse";
            }


            if (internationalSymbol != null)
            {
                newAdr.Landeskennzeichen = internationalSymbol;
            }
            else
            {
                newAdr.Landeskennzeichen = "D";
            }
            if (postalCode == null)
            {
                newAdr.PLZ = "xxxxx";
            }
            else
            {
                postalCode = postalCode.Replace("F-", "");
                postalCode = postalCode.Replace("FL-", "");
                postalCode = postalCode.Replace("A-", "");
                postalCode = postalCode.Replace("I-", "");
                newAdr.PLZ = postalCode;
            }
            if (location == null)
            {
                newAdr.Ort = "xxx";
            }
            else
            {
                newAdr.Ort = location;
            }
            // Unlike the other overload, this one takes the house number only from houseNumber,
            // ignores the number parsed by getStreet, and sets no repGuid.
            if (houseNumber == null)
            {
                newAdr.Hausnummer = "xxx";
            }
            else
            {
                newAdr.Hausnummer = houseNumber;
            }

            if (zusatzinfo == null)
            {
                newAdr.ZusatzInfo = "xxx";
            }
            else
            {
                newAdr.ZusatzInfo = zusatzinfo;
            }

            if (street != null)
            {
                street = street.Replace("_", " ");
                newAdr.Strasse = getStreet(street);
            }
            else
            {
                newAdr.Strasse = "xx";
            }


            newAdr.RefToTblTeilnehmerAd = newTeil;
            newAdr.Save();
        }

        /// <summary>
        /// Overwrites the address whose AutoIDAdr equals autoid in ses, using the same null
        /// placeholders and postal-code cleanup as setNewAdressData, and reassigns it to newTeil.
        /// The address must exist, because its properties are set directly on the found object.
        /// </summary>
        public static void UpdateAdressData(string internationalSymbol, string postalCode, string houseNumber, string Adressart, string location, string street, string zusatzinfo, int autoid, tblTeilnehmer newTeil, Session ses)
        {
            CriteriaOperator crit;
            crit = CriteriaOperator.Parse("AutoIDAdr = ?", autoid);

            tblAdresse newAdr = (tblAdresse)ses.FindObject(typeof(tblAdresse), crit);

            if (Adressart != null && Adressart.Trim().Length > 0)
            {
                // Adressart is stored as given, without the numbering that new addresses receive.
                newAdr.Adressart = Adressart;
            }
            else
            {
                newAdr.Adressart = "Hauptadresse";
            }


            if (internationalSymbol != null)
            {
                newAdr.Landeskennzeichen = internationalSymbol;
            }
            else
            {
                newAdr.Landeskennzeichen = "D";
            }
            if (postalCode == null)
            {
                newAdr.PLZ = "xxxxx";
            }
            else
            {
                postalCode = postalCode.Replace("F-", "");
                postalCode = postalCode.Replace("FL-", "");
                postalCode = postalCode.Replace("A-", "");
                postalCode = postalCode.Replace("I-", "");

                newAdr.PLZ = postalCode;
            }
            if (location == null)
            {
                newAdr.Ort = "xxx";
            }
            else
            {
                newAdr.Ort = location;
            }
            if (houseNumber == null)
            {
                newAdr.Hausnummer = "xxx";
            }
            else
            {
                newAdr.Hausnummer = houseNumber;
            }

            if (zusatzinfo == null)
            {
                newAdr.ZusatzInfo = "xxx";
            }
            else
            {
                newAdr.ZusatzInfo = zusatzinfo;
            }

            if (street != null)
            {
                street = street.Replace("_", " ");
                // Only the street part from getStreet is stored; the house number comes from
                // houseNumber.
                newAdr.Strasse = getStreet(street);
            }
            else
            {
                newAdr.Strasse = "xx";
            }


            newAdr.RefToTblTeilnehmerAd = newTeil;
            newAdr.Save();
        }

	}
}
