/*
 * Serves content files out of a zip archive with SharpZipLib. Asset-style names become '/' entry
 * paths, existence is checked against the archive's index, and reads return entry streams. The
 * archive file stays open for this object's lifetime.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.IO;

namespace sollavex.Millefoglie
{
    public class ZipDirectory : IContentDirectory
    {
        public ZipFile Archive { get; private set; }

        /// <summary>
        /// directory is the path of the zip file itself; password is used for encrypted entries.
        /// </summary>
        public ZipDirectory(string directory, string password=null)
        {
            var fs = new FileStream(directory, FileMode.Open, FileAccess.Read);
            // Not left open: the archive closes the stream when it is closed or fails to open.
            Archive = new ZipFile(fs, false);
            Archive.Password = password;
        }

        public bool Exists(string fileName)
        {
            var localPath = fileName.Replace('\\', '/');
            // FindEntry with ignoreCase false makes lookups case-sensitive; a negative index means
            // there is no such entry.
            return Archive.FindEntry(localPath, false) >= 0;
        }

        public Stream OpenRead(string fileName)
        {
            var localPath = fileName.Replace('\\', '/');
            var entry = Archive.GetEntry(localPath);
            return Archive.GetInputStream(entry);
        }

        public string ReadAllText(string fileName)
        {
            var localPath = fileName.Replace('\\', '/');
            // Disposing the reader also closes the entry stream.
            using var reader = new StreamReader(OpenRead(localPath));
            return reader.ReadToEnd();
        }

        public IEnumerable<string> ReadLines(string fileName)
        {
            var localPath = fileName.Replace('\\', '/');
            // Runs lazily as an iterator. The entry opens on the first MoveNext, and the reader is
            // disposed when enumeration finishes or the enumerator is disposed.
            var stream = OpenRead(localPath);
            using var reader = new StreamReader(stream);
            while (!reader.EndOfStream)
            {
                yield return reader.ReadLine();
            }
        }

    }
}
