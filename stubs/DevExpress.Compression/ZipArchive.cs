// Stand-in for DevExpress.Compression, which no registry serves here: reads a zip file through System.IO.Compression.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

namespace DevExpress.Compression
{
    public class ZipArchive : IEnumerable<ZipItem>, IDisposable
    {
        private readonly System.IO.Compression.ZipArchive archive;

        private ZipArchive(System.IO.Compression.ZipArchive archive)
        {
            this.archive = archive;
        }

        public static ZipArchive Read(string path) => new ZipArchive(ZipFile.OpenRead(path));

        public IEnumerator<ZipItem> GetEnumerator() => archive.Entries.Select(e => new ZipItem(e)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() => archive.Dispose();
    }
}
