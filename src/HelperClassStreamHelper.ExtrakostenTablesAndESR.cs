/*
 * Builds and recalculates extra-cost tables held as DataTables with net unit price, VAT rate,
 * gross unit value, unit count and totals. Gross values come from
 * BruttoNetto.getCalculatedBruttoValue with the shared publicProperties settings. Price-detail and
 * discount-card tables are parsed from XML strings, with comma decimals normalized and fallback
 * tables instead of exceptions, and getStringFromTabelle writes tables back to XML. Further
 * helpers compute week bounds and ages, load Excel sheets over OLE DB and reload XPO objects. The
 * ESR methods assemble strings from an amount, customer and booking numbers by zero-padding each
 * part to a fixed width and appending streamHelperESR.pz results, with a second layout when the
 * alternative-mode setting is on.
 */
namespace K3Daten
{
    using DevExpress.XtraEditors.Repository;
    using KursOrganizer;
    using KursOrganizer.classes;
    using K3.classes;
    using K3Daten.Data;
    using System;
    using System.Data;
    using System.Data.OleDb;
    using System.Globalization;

    using System.IO;
    using System.Linq;
    using DevExpress.Xpo;

    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// Pauschalberechnung von Extrakosten die eine Anzahl Einheiten haben und in der Mehrwertsteuer
        /// reduziert werden sollen, wenn anzahlMinus1 = true ist.
        /// Doppeltgemoppelt
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="Kurseinheiten"></param>
        /// <returns></returns>
        public static DataTable getExtraKostenMitAktuellerAnzahlKurseinheiten(DataTable dt, decimal Kurseinheiten, decimal MWST)
        {
            // Recalculates every row of an extra-cost table in place and returns the same table. A
            // null table is replaced by an empty one from createExtraKostenTabelle, which has no
            // rows, so all loops then do nothing. Unlike the overload without MWST, the gross
            // figures of every row use the MWST argument, not the row's own Umsatzsteuer value.
            if (dt == null) dt = HelperClassStreamHelper.createExtraKostenTabelle();
            dt.Locale = CultureInfo.InvariantCulture;
            foreach (DataRow dr in dt.Rows)
            {
                // Columns are addressed by position: in a table from createExtraKostenTabelle, 1
                // to 4 are KostenJeEinheit, BruttoKosten, Umsatzsteuer and Gesamtkosten. Commas
                // become dots first, so "12,50" parses under the invariant culture as 12.50. An
                // empty or DBNull cell turns into an empty string and makes Convert.ToDecimal
                // throw a FormatException.
                dr[1] = dr[1].ToString().Replace(",", ".");
                dr[2] = dr[2].ToString().Replace(",", ".");
                dr[3] = dr[3].ToString().Replace(",", ".");
                dr[4] = dr[4].ToString().Replace(",", ".");

                dr[1] = Convert.ToDecimal(dr[1].ToString(), CultureInfo.InvariantCulture);
                dr[2] = Convert.ToDecimal(dr[2].ToString(), CultureInfo.InvariantCulture);
                dr[3] = Convert.ToDecimal(dr[3].ToString(), CultureInfo.InvariantCulture);
                dr[4] = Convert.ToDecimal(dr[4].ToString(), CultureInfo.InvariantCulture);
            }

            // A table lacking the flag gets the column added, and the loop below sets false on the
            // rows that already exist, so the reads of dr["anzahlMinus1"] further down cannot
            // fail.
            if (!dt.Columns.Contains("anzahlMinus1"))
            {
                DataColumn dcAnzahlMinus1 = new DataColumn
                {
                    Caption = "anzahlMinus1",
                    ColumnName = "anzahlMinus1",
                    DataType = System.Type.GetType("System.Boolean"),
                    DefaultValue = false
                };

                dt.Columns.Add(dcAnzahlMinus1);

                foreach (DataRow dr in dt.Rows)
                {
                    dr["anzahlMinus1"] = false;
                }
            }

            // NettoGesamtPreis is written for every row below, so a table without it gets a
            // decimal column added first.
            if (!dt.Columns.Contains("NettoGesamtPreis"))
            {
                dt.Columns.Add("NettoGesamtPreis", typeof(decimal));
            }

            foreach (DataRow dr in dt.Rows)
            {
                decimal ProzSatzVAT = MWST;
                string mwstString = dr["Umsatzsteuer"].ToString().Replace(",", ".");

                int anzahl = 0;

                // The flag counts as set when it is a boxed true or when its text contains "true"
                // in any letter case, which also covers values read back from XML as strings. A
                // set flag removes one unit from the gross total.
                if (dr["anzahlMinus1"].Equals(true) | dr["anzahlMinus1"].ToString().ToLower().Contains("true"))
                    anzahl = 1;
                else
                    anzahl = 0;

                // Kurseinheiten is the parameter itself, so once a flagged row meets a count of
                // zero, the count stays 1 for every later row of the loop, flagged or not. With
                // count 1 and the flag set, Gesamtkosten becomes 0 times the gross unit value.
                if (Kurseinheiten == 0 && anzahl == 1) Kurseinheiten = 1;



                string sDecimalValue = dr["AnzahlEinheiten"].ToString().Replace(",", ".");
                string sStringUST = dr["Umsatzsteuer"].ToString().Replace(",", ".");
                string sStringNetto = dr["KostenJeEinheit"].ToString().Replace(",", ".");


                decimal currentAnzahl = Convert.ToDecimal(sDecimalValue, CultureInfo.InvariantCulture);

                decimal umsatzsteuerWert = ProzSatzVAT;
                decimal Netto = Convert.ToDecimal(sStringNetto, CultureInfo.InvariantCulture);
                decimal KostenJeEinheit = Convert.ToDecimal(dr["KostenJeEinheit"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

                // Gesamtkosten is the gross unit value times the course units minus the flag. For
                // example, 10 units with the flag set and a gross unit value of 11 give 9 × 11 =
                // 99 before checkForRoundedValue. The gross unit value comes from the net unit
                // price, the rate and the shared PropertiesClass.
                dr["Gesamtkosten"] = checkForRoundedValue(Convert.ToDecimal((Kurseinheiten - anzahl) * BruttoNetto.getCalculatedBruttoValue(Netto, umsatzsteuerWert, publicProperties.Instance().PropertiesClass), CultureInfo.InvariantCulture));
                dr["BruttoKosten"] = checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(Netto, umsatzsteuerWert, publicProperties.Instance().PropertiesClass), CultureInfo.InvariantCulture));

                // The row's own AnzahlEinheiten is overwritten with the course units.
                // NettoGesamtPreis uses the full count without subtracting the flag, so in the
                // example above it is 10 times the net unit price.
                dr["AnzahlEinheiten"] = Kurseinheiten;
                dr["NettoGesamtPreis"] = Netto * Kurseinheiten;
            }

            return dt;
        }

        /// <summary>
        /// Pauschalberechnung von Extrakosten die eine Anzahl Einheiten haben und in der Mehrwertsteuer
        /// reduziert werden sollen, wenn anzahlMinus1 = true ist.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="Kurseinheiten"></param>
        /// <returns></returns>
        public static DataTable getExtraKostenMitAktuellerAnzahlKurseinheiten(DataTable dt, decimal Kurseinheiten)
        {
            // Same steps as the overload taking MWST, except that each row is priced with its own
            // Umsatzsteuer value.
            if (dt == null) dt = createExtraKostenTabelle();
            dt.Locale = CultureInfo.InvariantCulture;
            foreach (DataRow dr in dt.Rows)
            {
                dr[1] = dr[1].ToString().Replace(",", ".");
                dr[2] = dr[2].ToString().Replace(",", ".");
                dr[3] = dr[3].ToString().Replace(",", ".");
                dr[4] = dr[4].ToString().Replace(",", ".");

                dr[1] = Convert.ToDecimal(dr[1].ToString(), CultureInfo.InvariantCulture);
                dr[2] = Convert.ToDecimal(dr[2].ToString(), CultureInfo.InvariantCulture);
                dr[3] = Convert.ToDecimal(dr[3].ToString(), CultureInfo.InvariantCulture);
                dr[4] = Convert.ToDecimal(dr[4].ToString(), CultureInfo.InvariantCulture);
            }

            if (!dt.Columns.Contains("anzahlMinus1"))
            {
                DataColumn dcAnzahlMinus1 = new DataColumn
                {
                    Caption = "anzahlMinus1",
                    ColumnName = "anzahlMinus1",
                    DataType = System.Type.GetType("System.Boolean"),
                    DefaultValue = false
                };

                dt.Columns.Add(dcAnzahlMinus1);

                foreach (DataRow dr in dt.Rows)
                {
                    dr["anzahlMinus1"] = false;
                }
            }

            if (!dt.Columns.Contains("NettoGesamtPreis"))
            {
                dt.Columns.Add("NettoGesamtPreis", typeof(decimal));
            }

            foreach (DataRow dr in dt.Rows)
            {
                decimal ProzSatzVAT = 0;
                string mwstString = dr["Umsatzsteuer"].ToString().Replace(",", ".");


                // An empty or non-numeric Umsatzsteuer text throws here, before any value of the
                // row is written.
                ProzSatzVAT = getValidUST(Convert.ToDecimal(mwstString, CultureInfo.InvariantCulture));

                int anzahl = 0;

                if (dr["anzahlMinus1"].Equals(true) | dr["anzahlMinus1"].ToString().ToLower().Contains("true"))
                    anzahl = 1;
                else
                    anzahl = 0;

                if (Kurseinheiten == 0 && anzahl == 1) Kurseinheiten = 1;



                string sDecimalValue = dr["AnzahlEinheiten"].ToString().Replace(",", ".");
                string sStringUST = dr["Umsatzsteuer"].ToString().Replace(",", ".");
                string sStringNetto = dr["KostenJeEinheit"].ToString().Replace(",", ".");

                decimal currentAnzahl = Convert.ToDecimal(sDecimalValue, CultureInfo.InvariantCulture);
                decimal umsatzsteuerWert = Convert.ToDecimal(sStringUST, CultureInfo.InvariantCulture);
                decimal Netto = Convert.ToDecimal(sStringNetto, CultureInfo.InvariantCulture);
                decimal KostenJeEinheit = Convert.ToDecimal(dr["KostenJeEinheit"].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

                // The gross value uses the row's own rate. Two rows with the same net price but
                // rates of 8.1 and 2.5 therefore get different BruttoKosten and Gesamtkosten.
                dr["Gesamtkosten"] = checkForRoundedValue(Convert.ToDecimal((Kurseinheiten - anzahl) * BruttoNetto.getCalculatedBruttoValue(Netto, umsatzsteuerWert, publicProperties.Instance().PropertiesClass), CultureInfo.InvariantCulture));
                dr["BruttoKosten"] = checkForRoundedValue(Convert.ToDecimal(BruttoNetto.getCalculatedBruttoValue(Netto, umsatzsteuerWert, publicProperties.Instance().PropertiesClass), CultureInfo.InvariantCulture));

                dr["AnzahlEinheiten"] = Kurseinheiten;
                dr["NettoGesamtPreis"] = Netto * Kurseinheiten;
            }

            return dt;
        }

        #region Date

        /// <summary>
        /// Gets the first day of week.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns></returns>
        public static DateTime GetFirstDayOfWeek(DateTime dateTime)
        {
            // Steps back one day at a time until Monday, so weeks run Monday to Sunday, and a
            // Monday input stays on its own date. The time of day is dropped, so a Wednesday at
            // 14:30 gives the preceding Monday at midnight.
            while (dateTime.DayOfWeek != DayOfWeek.Monday)
            {
                dateTime = dateTime.Subtract(new TimeSpan(1, 0, 0, 0));
            }
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
        }

        /// <summary>
        /// Gets the last day of week.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns></returns>
        public static DateTime GetLastDayOfWeek(DateTime dateTime)
        {
            // Steps forward to Sunday, the end of the Monday-based week used by GetFirstDayOfWeek.
            // A Sunday input stays on its date, and the result is that day at midnight, not at its
            // end.
            while (dateTime.DayOfWeek != DayOfWeek.Sunday)
            {
                dateTime = dateTime.AddDays(1);
            }
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
        }

        #endregion

        #region strings to stuff

        /// <summary>
        /// Returns a PreisDetails Table to edit
        /// </summary>
        /// <param name="preisDetails"></param>
        /// <returns></returns>
        public static DataTable getPreisDetailsFromString(string preisDetails)
        {
            DataTable dtPreisDetails = new DataTable();
            dtPreisDetails.Locale = CultureInfo.InvariantCulture;


            DataSet ds = new DataSet();

            // Any exception in this block ends in createPreisDetails(false). Examples are a null
            // or empty string, XML that yields no table (ds.Tables[0] then throws) and a cell that
            // is not numeric.
            try
            {
                StringReader sr = new StringReader(preisDetails);


                ds.ReadXml(sr);
                dtPreisDetails = ds.Tables[0];

                foreach (DataRow dr in dtPreisDetails.Rows)
                {
                    // Columns 1 to 3 are converted by position, with commas read as decimal
                    // points. XML without an inline schema gives string columns from ReadXml, so
                    // this step normalizes their text.
                    dr[1] = Convert.ToDecimal(dr[1].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    dr[2] = Convert.ToDecimal(dr[2].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                    dr[3] = Convert.ToDecimal(dr[3].ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                }

                // A column's DataType cannot be changed once it holds data, so Selected is retyped
                // to Boolean by copying into Selected1, dropping Selected, re-adding it as Boolean
                // and copying back. Only text containing "true" becomes true, and anything else,
                // including empty, becomes false. Selected ends up as the last column. A table
                // without Selected gets it added with the default String type.
                if (dtPreisDetails.Columns.Contains("Selected"))
                {
                    dtPreisDetails.Columns.Add("Selected1", typeof(System.Boolean));

                    foreach (DataRow dr1 in dtPreisDetails.Rows)
                    {
                        if (dr1["Selected"].ToString().ToLower().Contains("true")) dr1["Selected1"] = true; else dr1["Selected1"] = false;

                    }
                    dtPreisDetails.Columns.Remove("Selected");



                    dtPreisDetails.Columns.Add("Selected", typeof(System.Boolean));
                    foreach (DataRow dr1 in dtPreisDetails.Rows)
                    {
                        if (dr1["Selected1"].ToString().ToLower().Contains("true")) dr1["Selected"] = true; else dr1["Selected"] = false;
                    }
                    dtPreisDetails.Columns.Remove("Selected1");
                }
                else dtPreisDetails.Columns.Add("Selected");
            }
            catch
            {
                dtPreisDetails = HelperClassStreamHelper.createPreisDetails(false);
            }

            // A table that parsed but has no columns is replaced by createPreisDetails(true),
            // which is called with a different argument than the catch path uses.
            if (dtPreisDetails.Columns.Count == 0) dtPreisDetails = HelperClassStreamHelper.createPreisDetails(true);
            return dtPreisDetails;
        }

        /// <summary>
        /// Returns a Rabattkarten Table to edit
        /// </summary>
        /// <param name="RabattkartenString"></param>
        /// <returns></returns>
        public static DataTable getRabattkartenFromString(string RabattkartenString)
        {
            // Parses a discount-card XML string into a table named RabattkartenTabelle that always
            // ends up with a RabattBetrag column. Bad input does not raise an exception to the
            // caller.
            DataTable dtRabattkarten = new DataTable();
            dtRabattkarten.Locale = CultureInfo.InvariantCulture;

            DataSet ds = new DataSet();

            try
            {
                StringReader sr = new StringReader(RabattkartenString);


                ds.ReadXml(sr);


                // Well-formed XML that yields no table gives an empty table with the two expected
                // columns instead of failing on ds.Tables[0].
                if (ds.Tables.Count == 0)
                {
                    if (!dtRabattkarten.Columns.Contains("RabattkartenText"))
                    {
                        dtRabattkarten.Columns.Add("RabattkartenText", typeof(System.String));
                    }

                    if (!dtRabattkarten.Columns.Contains("RabattBetrag"))
                    {
                        dtRabattkarten.Columns.Add("RabattBetrag", typeof(System.Decimal));
                    }
                    dtRabattkarten.TableName = "RabattkartenTabelle";
                }
                else dtRabattkarten = ds.Tables[0];

                // The amount is taken from the second column by position, with commas read as
                // decimal points. On the freshly built two-column table this loop sees no rows.
                foreach (DataRow dr in dtRabattkarten.Rows)
                {
                    dr[1] = Convert.ToDecimal(dr[1].ToString().Replace(",", "."), CultureInfo.InvariantCulture);

                }


            }
            catch
            {
                // A failure can happen after ds.Tables[0] was taken, for example on a non-numeric
                // amount. dtRabattkarten then already is that table, so the rows converted so far
                // are kept and only absent columns are added.
                if (!dtRabattkarten.Columns.Contains("RabattkartenText"))
                {
                    dtRabattkarten.Columns.Add("RabattkartenText", typeof(System.String));
                }

                if (!dtRabattkarten.Columns.Contains("RabattBetrag"))
                {
                    dtRabattkarten.Columns.Add("RabattBetrag", typeof(System.Decimal));
                }
                dtRabattkarten.TableName = "RabattkartenTabelle";
            }

            // Whichever path was taken, the result has a RabattBetrag column and the fixed table
            // name, which WriteXml uses as the row element name.
            if (!dtRabattkarten.Columns.Contains("RabattBetrag"))
            {
                dtRabattkarten.Columns.Add("RabattBetrag", typeof(System.Decimal));
            }
            dtRabattkarten.TableName = "RabattkartenTabelle";

            return dtRabattkarten;
        }

        /// <summary>
        /// Returns the DataTable as a String wiht the Schema.
        /// </summary>
        /// <param name="dtSheet"></param>
        /// <param name="mitSchema"></param>
        /// <returns></returns>
        public static string getStringFromTabelle(DataTable dtSheet, bool mitSchema)
        {
            string result;
            // Writes the table with its inline XSD, so a later ReadXml restores the column types
            // instead of inferring strings. A null table throws, since nothing here is caught.
            using (StringWriter sw = new StringWriter())
            {
                dtSheet.WriteXml(sw, System.Data.XmlWriteMode.WriteSchema);

                result = sw.ToString();

            }
            return result;
        }

        /// <summary>
        /// Returns the DataTable as a String.
        /// </summary>
        /// <param name="dtSheet"></param>
        /// <returns></returns>
        public static string getStringFromTabelle(DataTable dtSheet)
        {
            string result = string.Empty;
            // Writes the table without a schema, so readers such as getPreisDetailsFromString get
            // string columns back and parse the numbers themselves. A table without columns, or
            // any exception including a null table, yields the XML of an empty
            // createExtraKostenTabelle(true) table instead of an empty string.
            try
            {
                if (dtSheet.Columns.Count == 0)
                {
                    using (StringWriter sw = new StringWriter())
                    {
                        HelperClassStreamHelper.createExtraKostenTabelle(true).WriteXml(sw);

                        result = sw.ToString();
                    }
                }
                else
                {
                    using (StringWriter sw = new StringWriter())
                    {
                        dtSheet.WriteXml(sw);

                        result = sw.ToString();
                    }
                }
            }
            catch
            {
                using (StringWriter sw = new StringWriter())
                {
                    HelperClassStreamHelper.createExtraKostenTabelle(true).WriteXml(sw);

                    result = sw.ToString();
                }
            }

            return result;
        }

        #endregion strings to stuff

        /// <summary>
        /// Berechnet das Alter zum ausgewählten Datum.
        /// Bsp: GetAgeFromDate(birthday, myKursKopf.StartDatum);
        /// </summary>
        /// <param name="birthday"></param>
        /// <param name="compareDate"></param>
        /// <returns></returns>
        public static int GetAgeFromDate(DateTime birthday, DateTime compareDate)
        {
            // Counts whole years. The year difference drops by one when the birthday, moved into
            // the comparison year, still lies after compareDate. For example, born in autumn and
            // compared in spring 30 years later gives 30 − 1 = 29. A compareDate before the
            // birthday gives a negative age.
            int age = compareDate.Year - birthday.Year;

            birthday = birthday.AddYears(age);

            if (compareDate.CompareTo(birthday) < 0)
            {
                age--;
            }

            return age;
        }





        #region create tables

        /// <summary>
        /// Builds an empty extra-cost table. The positional reads in the methods above depend on
        /// this column order: index 1 KostenJeEinheit, 2 BruttoKosten, 3 Umsatzsteuer, 4
        /// Gesamtkosten.
        /// </summary>
        public static DataTable createExtraKostenTabelle(bool withSelected)
        {
            DataTable dt = new DataTable();

            dt.Locale = CultureInfo.InvariantCulture;

            if (!dt.Columns.Contains("Beschreibung"))
            {
                dt.TableName = "ExtraKostenTabelle";

                dt.Columns.Add("Beschreibung", typeof(System.String));
                dt.Columns.Add("KostenJeEinheit", typeof(System.Decimal));
                dt.Columns.Add("BruttoKosten", typeof(System.Decimal));
                dt.Columns.Add("Umsatzsteuer", typeof(System.Decimal));
                dt.Columns.Add("Gesamtkosten", typeof(System.Decimal));
                dt.Columns.Add("AnzahlEinheiten", typeof(System.Decimal));
                // In this variant Selected sits at index 6, before NettoGesamtPreis. On a new
                // table each Contains check finds nothing, so every column is added once, and the
                // later Selected check finds the column already present.
                dt.Columns.Add("Selected", typeof(System.Boolean));
                dt.Columns.Add("NettoGesamtPreis", typeof(System.Decimal));
                if (!dt.Columns.Contains("Kostenstelle"))
                {
                    dt.Columns.Add("ErloesKonto", typeof(string));
                    dt.Columns.Add("Kostenstelle", typeof(string));
                }
                if (!dt.Columns.Contains("anzahlMinus1"))
                {
                    DataColumn dcAnzahlMinus1 = new DataColumn
                    {
                        Caption = "anzahlMinus1",
                        ColumnName = "anzahlMinus1",
                        DataType = System.Type.GetType("System.Boolean"),
                        DefaultValue = false
                    };

                    // anzahlMinus1 defaults to false, so rows added later start without the
                    // one-unit reduction.
                    dt.Columns.Add(dcAnzahlMinus1);
                }
            }

            if (!dt.Columns.Contains("Selected"))
            {
                dt.Columns.Add("Selected", typeof(System.Boolean));
            }

            return dt;
        }

        /// <summary>
        /// Recalculates a single row in place and returns it. The owning table must have an
        /// anzahlMinus1 column, otherwise the indexer throws. If NettoGesamtPreis is missing it is
        /// added to the whole table, not just this row.
        /// </summary>
        public static DataRow getCalculatedDataRowExtrakosten(DataRow dr)
        {

            if (!dr.Table.Columns.Contains("NettoGesamtPreis")) dr.Table.Columns.Add("NettoGesamtPreis", typeof(System.Decimal));

            // An empty cell in any of the four columns read here, BruttoKosten included, makes
            // Convert.ToDecimal throw before the row is changed.
            string sDecimalValue = dr["AnzahlEinheiten"].ToString().Replace(",", ".");
            string sStringUST = dr["Umsatzsteuer"].ToString().Replace(",", ".");
            string sStringNetto = dr["KostenJeEinheit"].ToString().Replace(",", ".");
            string sBruttoKosten = dr["BruttoKosten"].ToString().Replace(",", ".");

            decimal currentAnzahl = Convert.ToDecimal(sDecimalValue, CultureInfo.InvariantCulture);
            decimal umsatzsteuerWert = Convert.ToDecimal(sStringUST, CultureInfo.InvariantCulture);
            decimal Netto = Convert.ToDecimal(sStringNetto, CultureInfo.InvariantCulture);
            decimal BruttoPreis = Convert.ToDecimal(sBruttoKosten, CultureInfo.InvariantCulture);

            int anzahl = 0;

            if (dr["anzahlMinus1"].Equals(true) | dr["anzahlMinus1"].ToString().ToLower().Contains("true"))
                anzahl = 1;
            else
                anzahl = 0;

            // Unlike the table-wide overloads, both totals use the row's own count minus the flag,
            // and no checkForRoundedValue is applied. For example, AnzahlEinheiten 5,
            // KostenJeEinheit 20 and the flag set give NettoGesamtPreis 4 × 20 = 80 and
            // Gesamtkosten 4 times the gross unit value.
            dr["Gesamtkosten"] = Convert.ToDecimal((currentAnzahl - anzahl) * BruttoNetto.getCalculatedBruttoValue(Netto, umsatzsteuerWert, publicProperties.Instance().PropertiesClass));
            dr["NettoGesamtPreis"] = Convert.ToDecimal(currentAnzahl - anzahl) * Netto;
            dr["BruttoKosten"] = BruttoNetto.getCalculatedBruttoValue(Netto, umsatzsteuerWert, publicProperties.Instance().PropertiesClass);

            // The parsed numbers are written back, so cells that held comma strings end up as
            // decimals.
            dr["AnzahlEinheiten"] = currentAnzahl;
            dr["KostenJeEinheit"] = Netto;
            dr["Umsatzsteuer"] = umsatzsteuerWert;

            return dr;
        }

        /// <summary>
        /// Same recalculation as getCalculatedDataRowExtrakosten, except that a row whose rate
        /// equals OldVatValue is repriced at NewVatValue and stores the new rate.
        /// </summary>
        public static DataRow getCalculatedDataRowExtrakostenWithVATChanges(DataRow dr, decimal OldVatValue, decimal NewVatValue)
        {

            if (!dr.Table.Columns.Contains("NettoGesamtPreis")) dr.Table.Columns.Add("NettoGesamtPreis", typeof(System.Decimal));

            string sDecimalValue = dr["AnzahlEinheiten"].ToString().Replace(",", ".");
            string sStringUST = dr["Umsatzsteuer"].ToString().Replace(",", ".");
            string sStringNetto = dr["KostenJeEinheit"].ToString().Replace(",", ".");
            string sBruttoKosten = dr["BruttoKosten"].ToString().Replace(",", ".");

            decimal currentAnzahl = Convert.ToDecimal(sDecimalValue, CultureInfo.InvariantCulture);
            decimal umsatzsteuerWert = Convert.ToDecimal(sStringUST, CultureInfo.InvariantCulture);
            decimal Netto = Convert.ToDecimal(sStringNetto, CultureInfo.InvariantCulture);
            decimal BruttoPreis = Convert.ToDecimal(sBruttoKosten, CultureInfo.InvariantCulture);

            // Only an exact decimal match is replaced. With old 7.7 and new 8.1, a row at 7.7
            // moves to 8.1, while a row at 2.5 keeps its rate but is still recalculated and
            // rewritten.
            if (umsatzsteuerWert == OldVatValue) umsatzsteuerWert = NewVatValue;

            int anzahl = 0;

            if (dr["anzahlMinus1"].Equals(true) | dr["anzahlMinus1"].ToString().ToLower().Contains("true"))
                anzahl = 1;
            else
                anzahl = 0;

            dr["Gesamtkosten"] = Convert.ToDecimal((currentAnzahl - anzahl) * BruttoNetto.getCalculatedBruttoValue(Netto, umsatzsteuerWert, publicProperties.Instance().PropertiesClass));
            dr["NettoGesamtPreis"] = Convert.ToDecimal(currentAnzahl - anzahl) * Netto;
            dr["BruttoKosten"] = BruttoNetto.getCalculatedBruttoValue(Netto, umsatzsteuerWert, publicProperties.Instance().PropertiesClass);

            dr["AnzahlEinheiten"] = currentAnzahl;
            dr["KostenJeEinheit"] = Netto;
            dr["Umsatzsteuer"] = umsatzsteuerWert;

            return dr;
        }


        /// <summary>
        /// Same layout as createExtraKostenTabelle(bool) but without a Selected column.
        /// NettoGesamtPreis is at index 6, followed by ErloesKonto, Kostenstelle and anzahlMinus1.
        /// </summary>
        public static DataTable createExtraKostenTabelle()
        {
            DataTable dt = new DataTable();

            dt.Locale = CultureInfo.InvariantCulture;

            if (!dt.Columns.Contains("Beschreibung"))
            {
                dt.TableName = "ExtraKostenTabelle";

                dt.Columns.Add("Beschreibung", typeof(System.String));
                dt.Columns.Add("KostenJeEinheit", typeof(System.Decimal));
                dt.Columns.Add("BruttoKosten", typeof(System.Decimal));
                dt.Columns.Add("Umsatzsteuer", typeof(System.Decimal));
                dt.Columns.Add("Gesamtkosten", typeof(System.Decimal));
                dt.Columns.Add("AnzahlEinheiten", typeof(System.Decimal));
                dt.Columns.Add("NettoGesamtPreis", typeof(System.Decimal));
                if (!dt.Columns.Contains("Kostenstelle"))
                {
                    dt.Columns.Add("ErloesKonto", typeof(string));
                    dt.Columns.Add("Kostenstelle", typeof(string));
                }

                if (!dt.Columns.Contains("anzahlMinus1"))
                {
                    DataColumn dcAnzahlMinus1 = new DataColumn
                    {
                        Caption = "anzahlMinus1",
                        ColumnName = "anzahlMinus1",
                        DataType = System.Type.GetType("System.Boolean"),
                        DefaultValue = false
                    };

                    dt.Columns.Add(dcAnzahlMinus1);
                }
            }

            return dt;
        }

        #endregion create tables

        #region Excel


        /// <summary>
        /// Reads every worksheet of an Excel 8.0 workbook through the Jet OLE DB provider into one
        /// DataSet, one table per sheet. headers chooses whether the first row supplies the column
        /// names.
        /// </summary>
        public static DataSet GetExcelDataSet(string excelFile, bool headers)
        {
            DataSet result = new DataSet();
            // Setup the connection to the workbook.
            OleDbConnection oconn = new OleDbConnection
            {
                ConnectionString = string.Format("Data Source={0};" +
                "Provider=Microsoft.Jet.OLEDB.4.0;", excelFile)
            };

            // The base string ends in a semicolon, so the extended properties can be appended
            // directly.
            if (headers)
                oconn.ConnectionString += "Extended Properties=\"Excel 8.0;HDR=Yes\"";
            else
                oconn.ConnectionString += "Extended Properties=\"Excel 8.0;HDR=No\"";

            // Open the connection.
            oconn.Open();
            // Get the sheet/s.
            DataTable sheets = oconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

            // Each schema entry of type TABLE is a sheet or named range. Its Table_Name is used
            // both in the bracketed SELECT and as the name of the filled DataTable.
            foreach (DataRow sheetRow in sheets.Rows)
            {
                // Get the name of the sheet.
                string sheetName = sheetRow["Table_Name"].ToString();
                // Get the name rows from the "Sheet".
                string strsql = string.Format("SELECT * FROM [{0}]", sheetName);
                // The adapter runs on the already open connection, so Fill leaves it open for the
                // next sheet.
                OleDbDataAdapter adapter = new OleDbDataAdapter(strsql, oconn);
                // Fill the data set.
                adapter.Fill(result, sheetName);
            }
            // Close the connection.
            oconn.Close();

            return result;
        }

        #endregion

        #region K3-Stream-Helpers



        /// <summary>
        /// Reloads the object's state from the data store through its own XPO session. A null
        /// argument throws here, unlike in reloadTarif.
        /// </summary>
        public static void reloadTeilnehmerTermin(tblNMKurseTeilnehmer teilnehmerTermin)
        {
            Session sesh = teilnehmerTermin.Session;
            sesh.Reload(teilnehmerTermin);
        }

        public static void reloadTarif(tblTarifeTeilnehmer tarif)
        {
            // A null tariff is ignored.
            if (tarif == null) return;
            Session sesh = tarif.Session;
            sesh.Reload(tarif);
        }

        public static void reloadTarif1(tblTarifeTeilnehmer tarif)
        {


            if (tarif == null) return;
            Session sesh = tarif.Session;

            sesh.Reload(tarif);

            // After the passed object is reloaded, the first entry in centralTempDataStore's
            // dataTarife with the same AutoIDNMTeilnehmerTarife is reloaded too, since that store
            // may hold a separate instance. Without a match nothing more happens.
            var columnDataList = from c in centralTempDataStore.Instance().dataTarife where c.AutoIDNMTeilnehmerTarife == tarif.AutoIDNMTeilnehmerTarife select c;

            tblTarifeTeilnehmer column = columnDataList.FirstOrDefault();
            if (column != null)
            {
                column.Reload();
            }
        }

        #endregion

        #region ESR Stuff

        /// <summary>
        /// Kurzversion ESR, wird nur bei der eBanking-Datei gebraucht
        /// </summary>
        /// <param name="Kundennummern"></param>
        /// <param name="buchungsnummer"></param>
        /// <returns></returns>
        public static string ESRKurz(string Kundennummern, string buchungsnummer)
        {
            //Erfassungsstellennummer(2 stellig) + Buchungsnummer(10 stellig) + Kundennummer(14 stellig) + PZ

            string strEsr = string.Empty;

            // The single-argument buchungsnummerConverter pads to 12 digits. C# prefers it over
            // the overload with the optional bool, so the 8-or-5 rule of that overload does not
            // apply here.
            string sBuchungsnummer = buchungsnummerConverter(buchungsnummer);

            string sKundennummer = kundennummerConverter(Kundennummern);

            string azeroField = string.Empty;

            // Zeros are appended on the right of the padded customer number up to 14 characters,
            // so "42" becomes "00042" and then "00042000000000". A longer number gets no extra
            // zeros and is not cut.
            for (int i = sKundennummer.Length; i < 14; i++)
                azeroField = azeroField + "0";

            string part1 = sBuchungsnummer + sKundennummer + azeroField;

            // The streamHelperESR.pz result for the 26 digits (12 booking, 14 customer) is
            // appended to them.
            strEsr = strEsr + part1 + streamHelperESR.pz(part1);

            //In den IS-Teilnehmer-Abrechnungsdialogen wird zwischen die einzelnen Blöcke der ESR-Teilnehmer-ID ein Leerzeichen eingefügt.

            string strEsrFormatted = string.Empty;

            // A space goes before positions 2, 7, 12, 17 and 22, which gives groups of 2, 5, 5, 5
            // and 5 characters followed by the rest.
            for (int i = 0; i < strEsr.Length; i++)
            {
                if (i == 2 | i == 7 | i == 12 | i == 17 | i == 22)
                    strEsrFormatted = strEsrFormatted + " ";

                strEsrFormatted = strEsrFormatted + strEsr.Substring(i, 1);
            }

            return strEsrFormatted;
        }

        /// <summary>
        /// Berechnung der Esr-Referenznummer,
        /// benötigt für den 3. Teil des Esr
        /// </summary>
        /// <param name="Referenznummer"></param>
        /// <param name="waehrung"></param>
        /// <returns></returns>
        public static string ESRReferenznummer(string Referenznummer, Waehrung waehrung)
        {
            //01 / 03 + Bezahlerreferenz(6 Stellen) + PZ

            string Erfassungsstellennummer = string.Empty;
            string ESRReferenznummer = string.Empty;

            // The prefix is "03" for Waehrung.firs and "01" for every other currency.
            if (waehrung == Waehrung.firs)
            {
                Erfassungsstellennummer = "03";
                ESRReferenznummer = "03";
            }
            else
            {
                Erfassungsstellennummer = "01";
                ESRReferenznummer = "01";
            }

            // referenzConverter left-pads to 6 digits, so "1234" gives "01001234" before the
            // streamHelperESR.pz result of those 8 characters is appended. A reference longer than
            // 6 is not shortened.
            ESRReferenznummer = ESRReferenznummer + referenzConverter(Referenznummer);

            ESRReferenznummer = ESRReferenznummer + streamHelperESR.pz(ESRReferenznummer);

            return ESRReferenznummer;
        }

        public static string ESRReferenznummer(string Referenznummer, Waehrung waehrung, bool b)
        {
            //01 / 03 + Bezahlerreferenz(6 Stellen) + PZ

            string Erfassungsstellennummer = string.Empty;
            string ESRReferenznummer = string.Empty;

            if (waehrung == Waehrung.firs)
            {
                Erfassungsstellennummer = "03";
                ESRReferenznummer = "03";
            }
            else
            {
                Erfassungsstellennummer = "01";
                ESRReferenznummer = "01";
            }

            // Only a 5-character reference is padded to 6. Other lengths stay as they are, so
            // "1234" yields "01-1234-" followed by the pz result.
            if (Referenznummer.Length == 5)
                Referenznummer = "0" + Referenznummer;

            ESRReferenznummer = string.Format("{0}-{1}", ESRReferenznummer, Referenznummer);

            // The dashes are part of the text passed to streamHelperESR.pz. For example, "12345"
            // gives "01-012345", and the result is that text, a dash and the pz result of those
            // nine characters.
            ESRReferenznummer = string.Format("{0}-{1}", ESRReferenznummer, streamHelperESR.pz(ESRReferenznummer));

            return ESRReferenznummer;
        }

        /// <summary>
        /// Berechnung ESR-Referenznummer für alternativen ESR
        /// benötigt für den 3. Teil des Esr
        /// </summary>
        /// <param name="Referenznummer"></param>
        /// <param name="waehrung"></param>
        /// <returns></returns>
        public static string ESREigeneReferenznummer(string Referenznummer, Waehrung waehrung, bool b)
        {
            //01 / 03 + Bezahlerreferenz(5 Stellen) + PZ

            if (publicProperties.Instance().PropertiesClass.nutzeAlternativesESRErzeugungsverfahren == KursOrganizer.CProperties.boolVal.ja)
                return publicProperties.Instance().PropertiesClass.ESRAlternativeKontoNummer;

            // Reached only when the alternative ESR mode is off. In that mode the configured
            // ESRAlternativeKontoNummer is returned for any reference and currency.
            string Erfassungsstellennummer = string.Empty;
            string ESRReferenznummer = string.Empty;

            if (waehrung == Waehrung.firs)
            {
                Erfassungsstellennummer = "03";
                ESRReferenznummer = "03";
            }
            else
            {
                Erfassungsstellennummer = "01";
                ESRReferenznummer = "01";
            }

            // Builds the same dashed format as ESRReferenznummer with the bool argument. The
            // removal below looks at index 3, the first character after "01-" or "03-".
            if (Referenznummer.Length == 5)
                Referenznummer = "0" + Referenznummer;

            ESRReferenznummer = string.Format("{0}-{1}", ESRReferenznummer, Referenznummer);

            ESRReferenznummer = string.Format("{0}-{1}", ESRReferenznummer, streamHelperESR.pz(ESRReferenznummer));

            // This drops a leading zero after the two-digit prefix: "01-012345-7" becomes
            // "01-12345-7". The check digit was still computed with that zero.
            if (ESRReferenznummer[3] == '0') ESRReferenznummer = ESRReferenznummer.Remove(3, 1);

            return ESRReferenznummer;
        }

        public static string ESRLang(DateTime dateComponent, string Kundennummer, string buchungsnummer, string Betrag, Waehrung waehrung, string EigeneReferenz, string NeueRechnungsnummer)
        {
            //Erfassungsstellennummer (2 stellig) + Betrag (10 stellig) + PZ (Prüfziffer) + Gesperrt + Erfassungsstellennummer  + JJQIIIIIIIIIIIIIICCCCCCCCCCCC + PZ + “+” + formatierte Bezahler-Referenznummer ggf.- PZ + “>”


            string ESRLang = string.Empty;



            // In alternative mode the string is built from configured values (ESRKonstante,
            // ESREigeneKontoNummerReferenzzeile) and 10-digit paddings. dateComponent and
            // EigeneReferenz are read only in the other branch.
            if (publicProperties.Instance().PropertiesClass.nutzeAlternativesESRErzeugungsverfahren == KursOrganizer.CProperties.boolVal.ja)
            {
                if (!Betrag.Contains(".") | !Betrag.Contains(","))
                {
                    var newString = string.Format("{0:F2}", Convert.ToDecimal(Betrag));
                    Betrag = newString;
                }

                string Erfassungsstellennummer = string.Empty;
                string ESRReferenznummer = string.Empty;

                if (waehrung == Waehrung.firs)
                {
                    ESRLang = "03";
                    Erfassungsstellennummer = "03";
                }
                else
                {
                    ESRLang = "01";
                    Erfassungsstellennummer = "01";
                }

                // betragConverter turns the amount into 10 digits without separators, so "12.50"
                // becomes "0000001250" and ESRLang is the 2-digit prefix plus 10 digits.
                ESRLang = ESRLang + betragConverter(Betrag);

                // pz is computed over betragConverter of the 12-character prefix and amount. That
                // text has no separators and is longer than 10, so it passes through unchanged.
                // The ">" closes the amount block.
                ESRLang = ESRLang + streamHelperESR.pz(betragConverter(ESRLang)).ToString() + ">";

                //Referenznummer

                string part2 = string.Empty;
                string part2_2 = K3.classes.publicProperties.Instance().PropertiesClass.ESRKonstante;
                // Customer and booking numbers are each left-padded to 10. NeueRechnungsnummer
                // replaces the booking number whenever it is non-empty.
                string part2_3 = kundennummerConverterAlternativ(Kundennummer);
                string part2_4 = string.Empty;

                if (string.IsNullOrEmpty(NeueRechnungsnummer))
                    part2_4 = buchungsnummerConverterAlternativ(buchungsnummer);
                else

                    part2_4 = buchungsnummerConverterAlternativ(NeueRechnungsnummer);


                // The reference is ESRKonstante, the customer number (for example "42" becomes
                // "0000000042") and the booking number, followed by the streamHelperESR.pz result
                // of those three joined together.
                part2 = K3.classes.publicProperties.Instance().PropertiesClass.ESRKonstante + part2_3 + part2_4 + streamHelperESR.pz(K3.classes.publicProperties.Instance().PropertiesClass.ESRKonstante + part2_3 + part2_4);

                ESRLang += part2;

                ESRLang += "+ ";

                // The block after "+ " is ESREigeneKontoNummerReferenzzeile exactly as configured,
                // with no padding and no computed character.
                ESRLang += K3.classes.publicProperties.Instance().PropertiesClass.ESREigeneKontoNummerReferenzzeile;

                ESRLang += ">";
            }
            else
            {
                if (!Betrag.Contains(".") | !Betrag.Contains(","))
                {
                    var newString = string.Format("{0:F2}", Convert.ToDecimal(Betrag));
                    Betrag = newString;
                }

                string Erfassungsstellennummer = string.Empty;
                string ESRReferenznummer = string.Empty;

                if (waehrung == Waehrung.firs)
                {
                    ESRLang = "03";
                    Erfassungsstellennummer = "03";
                }
                else
                {
                    ESRLang = "01";
                    Erfassungsstellennummer = "01";
                }

                // jahrquotaString is "000", the third and fourth digits of the four-digit year,
                // then the text from GetQuarter. A year with fewer than four digits would make
                // Substring throw.
                var halbjahr = GetQuarter(dateComponent);

                var jahr = dateComponent.Year.ToString().Substring(2, 2);

                string jahrquotaString = "000" + jahr + halbjahr;

                ESRLang = ESRLang + betragConverter(Betrag);

                ESRLang = ESRLang + streamHelperESR.pz(betragConverter(ESRLang)).ToString() + ">";


                //Referenznummer

                string part2 = string.Empty;
                string part2_2 = string.Empty;
                string part2_3 = kundennummerConverter(Kundennummer);
                string part2_4 = string.Empty;

                // This is the two-argument buchungsnummerConverter: an 8-character number is kept
                // as is, and any other number is left-padded to 5.
                if (string.IsNullOrEmpty(NeueRechnungsnummer))
                    part2_4 = buchungsnummerConverter(buchungsnummer, true);
                else

                    part2_4 = buchungsnummerConverter(NeueRechnungsnummer, true);





                // An 8-character booking number is passed through unpadded by
                // buchungsnummerConverter. In that case the customer number is zero-filled only to
                // 11 positions instead of 14, so that the reference keeps the same overall length.
                if (part2_4.Length == 8)
                {
                    for (int i = part2_3.Length; i < 11; i++)
                        part2_2 = part2_2 + "0";
                }
                else
                {
                    for (int i = part2_3.Length; i < 14; i++)
                        part2_2 = part2_2 + "0";
                }

                // The order here is period block, booking number, customer number, fill zeros. For
                // example, booking "123" gives "00123", and customer "42" gives "00042" plus 9
                // zeros. The streamHelperESR.pz result for the whole run is appended next.
                part2 = jahrquotaString + part2_4 + part2_3 + part2_2;


                ESRLang = ESRLang + part2 + streamHelperESR.pz(part2);

                ESRLang += "+ ";

                // The trailing block repeats the two-digit prefix and the 6-digit padded
                // EigeneReferenz, then appends the streamHelperESR.pz result for those characters
                // and a closing ">".
                ESRLang += Erfassungsstellennummer;


                ESRLang += referenzConverter(EigeneReferenz);

                ESRLang += streamHelperESR.pz(Erfassungsstellennummer + referenzConverter(EigeneReferenz));

                ESRLang += ">";
            }
            return ESRLang;
        }

        /// <summary>
        /// Builds a layout without the period block. The booking number is padded to 12 through the
        /// single-argument converter, and the customer number is followed by zeros up to 14
        /// characters.
        /// </summary>
        public static string ESRLang(string Kundennummer, string buchungsnummer, string Betrag, Waehrung waehrung, string EigeneReferenz)
        {
            //Erfassungsstellennummer (2 stellig) + Betrag (10 stellig) + PZ (Prüfziffer) + Gesperrt + Erfassungsstellennummer  + Buchungsnummer(12 Stellig) + Kundennummer(14stellig) + PZ + “+” + formatierte Bezahler-Referenznummer ggf.- PZ + “>”

            string ESRLang = string.Empty;

            if (!Betrag.Contains(".") | !Betrag.Contains(","))
            {
                var newString = string.Format("{0:F2}", Convert.ToDecimal(Betrag));
                Betrag = newString;
            }

            string Erfassungsstellennummer = string.Empty;
            string ESRReferenznummer = string.Empty;

            if (waehrung == Waehrung.firs)
            {
                ESRLang = "03";
                Erfassungsstellennummer = "03";
            }
            else
            {
                ESRLang = "01";
                Erfassungsstellennummer = "01";
            }

            ESRLang = ESRLang + betragConverter(Betrag);

            ESRLang = ESRLang + streamHelperESR.pz(betragConverter(ESRLang)).ToString() + ">";


            //Referenznummer

            string part2 = string.Empty;
            string part2_2 = string.Empty;
            string part2_3 = kundennummerConverter(Kundennummer);
            string part2_4 = buchungsnummerConverter(buchungsnummer);

            // For example, booking "987" gives "000000000987", and customer "42" gives "00042"
            // plus 9 zeros, so part2 has 26 digits before the pz result.
            if (part2_3.Length < 14)
                for (int i = part2_3.Length; i < 14; i++)
                    part2_2 = part2_2 + "0";

            part2 = part2_4 + part2_3 + part2_2;


            ESRLang = ESRLang + part2 + streamHelperESR.pz(part2);

            ESRLang += "+ ";

            ESRLang += Erfassungsstellennummer;


            ESRLang += referenzConverter(EigeneReferenz);

            ESRLang += streamHelperESR.pz(Erfassungsstellennummer + referenzConverter(EigeneReferenz));

            ESRLang += ">";

            return ESRLang;
        }

        /// <summary>
        /// Left-pads with zeros to 6 characters. The bound is fixed from the original length, so a
        /// longer string gets no zeros and is returned unchanged. A null reference throws on
        /// Length.
        /// </summary>
        private static string referenzConverter(string referenz)
        {
            string k = string.Empty;
            for (int i = referenz.Length, j = 0; j < (6 - i); j++)
            {
                k = k + "0";
            }

            return (k + referenz);
        }

        /// <summary>
        /// Left-pads to 12 digits, and longer numbers pass through unchanged. Single-argument calls
        /// resolve to this overload, not to the one with the optional bool.
        /// </summary>
        private static string buchungsnummerConverter(string buchungsnummer)
        {
            string k = string.Empty;
            for (int i = buchungsnummer.Length, j = 0; j < (12 - i); j++)
            {
                k = k + "0";
            }

            return (k + buchungsnummer);
        }

        /// <summary>
        /// Pads to 10 digits in the same way; this width is used by the alternative ESR mode.
        /// </summary>
        private static string buchungsnummerConverterAlternativ(string buchungsnummer)
        {
            string k = string.Empty;
            for (int i = buchungsnummer.Length, j = 0; j < (10 - i); j++)
            {
                k = k + "0";
            }

            return (k + buchungsnummer);
        }

        /// <summary>
        /// Method buchungsnummerConverter
        /// </summary>
        /// <param name="buchungsnummer"></param>
        /// <returns></returns>
        private static string buchungsnummerConverter(string buchungsnummer , bool a=true)
        {
            bool b = a; 
            string k = string.Empty;

            // An 8-character number is returned as is, and shorter ones are padded to 5, so "123"
            // becomes "00123". Lengths of 5, 6, 7 or more than 8 stay unchanged.
            int length = buchungsnummer.Length;

            if (length == 8)
                return buchungsnummer;

            for (int j = 0; j < (5 - length); j++)
            {
                k = k + "0";
            }

            return k + buchungsnummer;
        }

        /// <summary>
        /// The zero count comes from the raw string length, but the digits appended come from
        /// Math.Abs of the parsed int. So "42" gives "00042", while "-42" gives "0042" and "0042"
        /// gives "042". Non-numeric text throws FormatException, and values beyond Int32 throw
        /// OverflowException.
        /// </summary>
        private static string kundennummerConverter(string kundennummer)
        {
            string k = string.Empty;
            for (int i = kundennummer.Length, j = 0; j < (5 - i); j++)
            {
                k = k + "0";
            }
            return k + Math.Abs(Convert.ToInt32(kundennummer)).ToString();
        }

        /// <summary>
        /// Same conversion, but padded to 10 instead of 5, so "42" becomes "0000000042".
        /// </summary>
        private static string kundennummerConverterAlternativ(string kundennummer)
        {
            string k = string.Empty;
            for (int i = kundennummer.Length, j = 0; j < (10 - i); j++)
            {
                k = k + "0";
            }
            return k + Math.Abs(Convert.ToInt32(kundennummer)).ToString();
        }

        private static string betragConverter(string betrag)
        {
            // An amount containing a separator is first reformatted to two decimals under the
            // current culture. Where the dot is that culture's decimal point, "12.5" becomes
            // "12.50", then "1250", then "0000001250".
            if (betrag.Contains(".") | betrag.Contains(","))
            {
                var newString = string.Format("{0:F2}", Convert.ToDecimal(betrag));
                betrag = newString;
            }

            // Both separators are stripped, so an amount without one is padded as is, and "1250"
            // also gives "0000001250".
            betrag = betrag.Replace(",", "");
            betrag = betrag.Replace(".", "");

            string k = string.Empty;
            // The zeros go on the left up to 10 characters. An amount with more than 10 digits is
            // not shortened.
            int length = betrag.Length;
            for (int j = 0; j < (10 - length); j++)
            {
                k = k + "0";
            }

            return k + betrag;
        }

        #endregion
    }
}
