/*
 * Due-date flags for a task, numbered from Today at zero through Custom, with Completed at six;
 * each value carries a localized description.
 */
using K3Daten;

namespace K3Daten
{
    /// <summary>
    /// Flag enumeration describes the status if the task.
    /// </summary>
    public enum FlagStatus
    {
        [LocalizedEnumDescription("Today")]
        Today = 0,
        [LocalizedEnumDescription("Tomorrow")]
        Tomorrow = 1,
        [LocalizedEnumDescription("This Week")]
        ThisWeek = 2,
        [LocalizedEnumDescription("Next Week")]
        NextWeek = 3,
        [LocalizedEnumDescription("No Date")]
        NoDate = 4,
        [LocalizedEnumDescription("Custom")]
        Custom = 5,
        [LocalizedEnumDescription("Completed")]
        Completed = 6
    }
}
