using K3Daten;

namespace K3Daten
{
    /// <summary>
    /// Task category enumeration describes the purpose of the task.
    /// </summary>
    public enum TaskCategory
    {
        /// <summary>
        /// Explicit numbers keep saved task categories valid if members are reordered.
        /// </summary>
        [LocalizedEnumDescription("House Chores")]
        HouseChores = 0,
        [LocalizedEnumDescription("Shopping")]
        Shopping = 1,
        [LocalizedEnumDescription("Office")]
        Office = 2,
    }
}
