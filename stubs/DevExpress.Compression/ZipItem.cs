// Stand-in for DevExpress.Compression, which no registry serves here: one zip entry, extracted under a folder by its stored path.
using System.IO;
using System.IO.Compression;

namespace DevExpress.Compression
{
    public class ZipItem
    {
        private readonly ZipArchiveEntry entry;

        internal ZipItem(ZipArchiveEntry entry)
        {
            this.entry = entry;
        }

        public string Name => entry.FullName;

        public void Extract(string path)
        {
            string target = Path.Combine(path, entry.FullName.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (entry.Name.Length > 0)
                entry.ExtractToFile(target, true);
        }
    }
}
