/*
 * Salutation titles for a contact, numbered from None at zero up to Prof at six, each with a
 * localized description.
 */
using K3Daten;

namespace K3Daten
{
    public enum ContactTitle
    {
        [LocalizedEnumDescription("None")]
        None = 0,
        [LocalizedEnumDescription("Dr")]
        Dr = 1,
        [LocalizedEnumDescription("Miss")]
        Miss = 2,
        [LocalizedEnumDescription("Mr")]
        Mr = 3,
        [LocalizedEnumDescription("Mrs")]
        Mrs = 4,
        [LocalizedEnumDescription("Ms")]
        Ms = 5,
        [LocalizedEnumDescription("Prof")]
        Prof = 6,
    }
}
