using System;

namespace K3Daten
{
    /// <summary>
    /// The display text of an enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizedEnumDescriptionAttribute : Attribute
    {
        public LocalizedEnumDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    /// <summary>
    /// Named by the files only in `using static`; the description itself sits in the attribute.
    /// </summary>
    public static class LocalizedEnumDescription
    {
    }
}
