/*
 * Gender values for a contact, each with a localized description.
 */
using K3Daten;

namespace K3Daten
{
    public enum ContactGender
    {
        [LocalizedEnumDescription("Male")]
        Male = 0,

        [LocalizedEnumDescription("Female")]
        Female = 1,
    }
}
