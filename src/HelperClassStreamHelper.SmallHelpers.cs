using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using DevExpress.Xpo;
using DevExpress.XtraEditors;

namespace K3Daten
{
    public partial class HelperClassStreamHelper
    {
        /// <summary>
        /// The folder of the program's assemblies; data files of the program lie below it.
        /// </summary>
        public static string AssemblyDirectory => Path.GetDirectoryName(typeof(HelperClassStreamHelper).Assembly.Location);

        /// <summary>
        /// Same as CashNummernCheck(ses, Year, VeranstalterID), with the session last.
        /// </summary>
        public static int CashNummernCheck(int Year, int VeranstalterID, Session ses)
        {
            return CashNummernCheck(ses, Year, VeranstalterID);
        }

        /// <summary>
        /// Adds the net amount at the VAT rate to the VAT table, as addRowdtUmsatzsteuer with add.
        /// </summary>
        public static DataTable addRowdtUmsatzsteuer(DataTable dtOriginal, decimal Netto, decimal UST)
        {
            return addRowdtUmsatzsteuer(dtOriginal, Netto, UST, true);
        }

        /// <summary>
        /// True when a network connection is up; otherwise, with showMessage, the user is told.
        /// </summary>
        public static bool WebIsConnected(bool showMessage)
        {
            bool connected = NetworkInterface.GetIsNetworkAvailable();
            if (!connected && showMessage) XtraMessageBox.Show("Keine Netzwerkverbindung.");
            return connected;
        }

        /// <summary>
        /// An empty price-detail table named "PreisDetails": Beschreibung, PreisNetto, PreisBrutto,
        /// Umsatzsteuer (the columns getPreisDetailsFromString reads by position) and, with
        /// withSelected, the choice columns Selected and Display.
        /// </summary>
        public static DataTable createPreisDetails(bool withSelected)
        {
            DataTable dt = new DataTable("PreisDetails");
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("Beschreibung", typeof(string));
            dt.Columns.Add("PreisNetto", typeof(decimal));
            dt.Columns.Add("PreisBrutto", typeof(decimal));
            dt.Columns.Add("Umsatzsteuer", typeof(decimal));
            if (withSelected)
            {
                dt.Columns.Add("Selected", typeof(bool));
                dt.Columns.Add("Display", typeof(string));
            }
            return dt;
        }

        /// <summary>
        /// The table as XML under the given table name, with its schema, so that an empty table
        /// keeps its columns and types when it is read back.
        /// </summary>
        public static string getStringFromDataTable(DataTable dt, string tableName)
        {
            dt.TableName = tableName;
            using (StringWriter sw = new StringWriter())
            {
                dt.WriteXml(sw, XmlWriteMode.WriteSchema);
                return sw.ToString();
            }
        }

        /// <summary>
        /// The image as PNG bytes.
        /// </summary>
        public static byte[] imageToByteArray(Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}
