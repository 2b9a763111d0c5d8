using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using KursOrganizer;

namespace K3.classes
{
    /// <summary>
    /// Holds the settings of the program. load() reads them from CProperties.xml beside the
    /// program (XmlSerializer of KursOrganizer.CProperties); without that file the defaults apply.
    /// </summary>
    public class publicProperties
    {
        private static publicProperties _instance;

        public static publicProperties Instance()
        {
            if (_instance == null)
            {
                _instance = new publicProperties();
            }
            return _instance;
        }

        public CProperties PropertiesClass { get; } = new CProperties();

        /// <summary>
        /// Reads the settings into PropertiesClass, so that holders of that object see them too.
        /// </summary>
        public void load()
        {
            string datei = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CProperties.xml");
            CProperties gelesen = new CProperties();
            if (File.Exists(datei))
            {
                using (FileStream stream = File.OpenRead(datei))
                {
                    gelesen = (CProperties)new XmlSerializer(typeof(CProperties)).Deserialize(stream);
                }
            }
            foreach (PropertyInfo property in typeof(CProperties).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanWrite)
                    property.SetValue(PropertiesClass, property.GetValue(gelesen));
            }
        }
    }
}
