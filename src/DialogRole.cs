/*
 * Tells whether a dialog creates a new item or edits one.
 */
using K3Daten;

namespace K3Daten
{
    public enum DialogRole
    {
        [LocalizedEnumDescription("New")]
        New = 0,
        [LocalizedEnumDescription("Edit")]
        Edit = 1
    }
}
