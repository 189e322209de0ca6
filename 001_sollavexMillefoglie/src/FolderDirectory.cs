/*
 * Serves content files from a folder on disk. Each method turns the asset-style name into a path
 * under Directory and passes it to the matching System.IO.File call.
 */
using System.Collections.Generic;
using System.IO;

namespace sollavex.Millefoglie
{

    public class FolderDirectory : IContentDirectory
    {
        public string Directory { get; private set; }

        public FolderDirectory(string directory)
        {
            Directory = directory;
        }


        public bool Exists(string fileName)
        {
            // Asset names use Windows-style separators; '/' is a separator on every platform, so
            // they are converted first.
            var localPath = fileName.Replace('\\', '/');
            return File.Exists(Path.Combine(Directory, localPath));
        }

        public Stream OpenRead(string fileName)
        {
            var localPath = fileName.Replace('\\', '/');
            return File.OpenRead(Path.Combine(Directory, localPath));
        }

        public string ReadAllText(string fileName)
        {
            var localPath = fileName.Replace('\\', '/');
            return File.ReadAllText(Path.Combine(Directory, localPath));
        }

        public IEnumerable<string> ReadLines(string fileName)
        {
            var localPath = fileName.Replace('\\', '/');
            // File.ReadLines hands the lines back lazily, one at a time, as the caller enumerates
            // them.
            return File.ReadLines(Path.Combine(Directory, localPath));
        }

    }

}
