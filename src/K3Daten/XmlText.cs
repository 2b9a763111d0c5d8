using System;
using System.IO;
using System.Xml.Serialization;

namespace K3Daten
{
    /// <summary>
    /// A DTO that a persistent class keeps as XML in a text column. An empty or unreadable text
    /// gives a new empty object.
    /// </summary>
    internal sealed class XmlText<T> where T : class, new()
    {
        private T value;
        private string text;

        public static T Read(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new T();
            try
            {
                using (StringReader reader = new StringReader(text))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader) ?? new T();
            }
            catch (InvalidOperationException)
            {
                return new T();
            }
        }

        public static string Write(T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// The object of the text. It stays the same object, with the changes made to it, as long
        /// as the text does not change.
        /// </summary>
        public T Get(string text)
        {
            if (value == null || this.text != text)
            {
                value = Read(text);
                this.text = text;
            }
            return value;
        }

        /// <summary>
        /// Keeps the object and returns its text for the column.
        /// </summary>
        public string Set(T value)
        {
            text = Write(value);
            this.value = value;
            return text;
        }
    }
}
