// Stand-in for DevExpress Utils, which no registry serves here: FindingFileName looks for a relative file in a directory and its parents.
using System.IO;

namespace DevExpress.Utils
{
    public static class FilesHelper
    {
        /// <summary>The full path of relativeName under startDir or the nearest parent holding it; empty when none does.</summary>
        public static string FindingFileName(string startDir, string relativeName)
        {
            string relative = relativeName.Replace('\\', Path.DirectorySeparatorChar);
            for (var dir = new DirectoryInfo(startDir); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, relative);
                if (File.Exists(path))
                    return path;
            }
            return string.Empty;
        }
    }
}
