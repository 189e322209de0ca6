/*
 * Looks a file name up across several IContentDirectory sources and reads it from the matching
 * one; all three readers share the same search. The loop keeps going after a hit, so a later
 * directory in the constructor's list overrides an earlier one holding the same name. Null comes
 * back when no directory has the file.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace sollavex.Millefoglie
{
    public class ContentDirectories
    {
        private IContentDirectory[] Directories;

        public ContentDirectories(params IContentDirectory[] directories)
        {
            Directories = directories;
        }

        public Stream OpenStream(string fileName)
        {
            IContentDirectory target = null;
            foreach (var dir in Directories)
            {
                if (dir.Exists(fileName))
                {
                    target = dir;
                }
            }

            // A missing file gives null here rather than an exception; callers such as OpenStream
            // in the content manager check for it.
            return target?.OpenRead(fileName) ?? null;
        }

        public string ReadAllText(string fileName)
        {
            IContentDirectory target = null;
            foreach (var dir in Directories)
            {
                if (dir.Exists(fileName))
                {
                    target = dir;
                }
            }

            return target?.ReadAllText(fileName) ?? null;
        }

        public IEnumerable<string> ReadLines(string fileName)
        {
            IContentDirectory target = null;
            foreach (var dir in Directories)
            {
                if (dir.Exists(fileName))
                {
                    target = dir;
                }
            }

            return target?.ReadLines(fileName) ?? null;
        }

    }

}
