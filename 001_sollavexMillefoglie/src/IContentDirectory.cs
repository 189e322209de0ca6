/*
 * Abstracts a named-file content source: existence check, stream, whole text, or lines.
 */
using System.Collections.Generic;
using System.IO;

namespace sollavex.Millefoglie
{
    public interface IContentDirectory
    {
        bool Exists(string fileName);
        Stream OpenRead(string fileName);
        string ReadAllText(string fileName);
        IEnumerable<string> ReadLines(string fileName);
    }
}
