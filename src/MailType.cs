/*
 * Mail box kinds a message can belong to, each with a localized description.
 */
using K3Daten;

namespace K3Daten
{
    public enum MailType
    {
        [LocalizedEnumDescription("Inbox")]
        Inbox = 0,
        [LocalizedEnumDescription("Deleted")]
        Deleted = 1,
        [LocalizedEnumDescription("Sent")]
        Sent = 2,
        [LocalizedEnumDescription("Draft")]
        Draft = 3
    }
}
