using System;

namespace K3Daten
{
    /// <summary>
    /// Folder will be stored with MailMessage
    /// </summary>
    [Flags]
    public enum MailFolder
    {
        /// <summary>
        /// Zero cannot be tested with HasFlag, since every value contains it; All matches only the
        /// empty combination.
        /// </summary>
        All = 0,
        Announcements = 0x001,
        ASP = 0x002,
        WinForms = 0x004,
        IDETools = 0x008,
        Frameworks = 0x010,
        Deleted = 0x020,
        /// <summary>
        /// Custom skips several bits, leaving room for further folders between 0x020 and 0x400.
        /// </summary>
        Custom = 0x400,
    }
}
