using System.Collections.Generic;
using System.IO;

namespace sollavex.Millefoglie
{

    /// <summary>
    /// Content source backed by a plain folder; file names are resolved relative to Directory.
    /// </summary>
    public class FolderDirectory : IContentDirectory
    {
        public string Directory { get; private set; }

        public FolderDirectory(string directory)
        {
            Directory = directory;
        }


        public bool Exists(string fileName)
        {
            // Path.Combine keeps a rooted fileName as it is, so an absolute path ignores
            // Directory.
            return File.Exists(Path.Combine(Directory, fileName));
        }

        public Stream OpenRead(string fileName)
        {
            return File.OpenRead(Path.Combine(Directory, fileName));
        }

        public string ReadAllText(string fileName)
        {
            return File.ReadAllText(Path.Combine(Directory, fileName));
        }

        public IEnumerable<string> ReadLines(string fileName)
        {
            return File.ReadLines(Path.Combine(Directory, fileName));
        }

    }

}
