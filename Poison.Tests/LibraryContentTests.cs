/*
 * Checks ContentDirectories, which looks up a name across its sources, with a later source winning
 * over an earlier one. Each test gets a fresh temp folder holding plain files and a
 * password-protected zip with overlapping and unique entries; the folder and the zip are both
 * wrapped as sources and combined in either order. Dispose closes the zip archive first so its
 * file is no longer held open, then deletes the whole folder.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using sollavex.Millefoglie;
using Xunit;

namespace Poison.Tests
{
    public class LibraryContentTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test has its own folder.
        /// </summary>
        readonly string Dir = Directory.CreateTempSubdirectory("libcontent").FullName;
        readonly FolderDirectory Folder;
        readonly ZipDirectory Zip;

        public LibraryContentTests()
        {
            // a.txt is in both sources with different text; f.txt and sub/c.txt are only in the
            // folder, sub/b.txt only in the zip.
            File.WriteAllText(Path.Combine(Dir, "a.txt"), "folder\nF");
            File.WriteAllText(Path.Combine(Dir, "f.txt"), "only folder");
            Directory.CreateDirectory(Path.Combine(Dir, "sub"));
            File.WriteAllText(Path.Combine(Dir, "sub", "c.txt"), "folder sub\nC");
            var zipPath = Path.Combine(Dir, "res.dat");
            // The password is set before any entry is written, so the entries are encrypted, as
            // the check on IsCrypted confirms.
            using (var zos = new ZipOutputStream(File.Create(zipPath)) { Password = "pw" })
            {
                foreach (var (name, text) in new[] { ("a.txt", "zip\nZ"), ("sub/b.txt", "in sub") })
                {
                    zos.PutNextEntry(new ZipEntry(name));
                    var bytes = System.Text.Encoding.UTF8.GetBytes(text);
                    zos.Write(bytes, 0, bytes.Length);
                }
            }
            Folder = new FolderDirectory(Dir);
            Zip = new ZipDirectory(zipPath, "pw");
            Assert.True(Zip.Archive.GetEntry("a.txt").IsCrypted);
        }

        public void Dispose()
        {
            Zip.Archive.Close();
            Directory.Delete(Dir, true);
        }

        static string ReadStream(Stream s) { using var r = new StreamReader(s); return r.ReadToEnd(); }

        [Fact]
        public void LaterSourceOverridesEarlier_PasswordZipRead()
        {
            // With the zip last its a.txt wins, f.txt falls through to the folder, and a '\' name
            // finds the zip's '/' entry.
            var zipLast = new ContentDirectories(Folder, Zip);
            Assert.Equal("zip\nZ", zipLast.ReadAllText("a.txt"));
            Assert.Equal(new[] { "zip", "Z" }, zipLast.ReadLines("a.txt").ToArray());
            Assert.Equal("only folder", ReadStream(zipLast.OpenStream("f.txt")));
            Assert.Equal("in sub", ReadStream(zipLast.OpenStream("sub\\b.txt")));
            // Reversed order: the folder's a.txt wins.
            var folderLast = new ContentDirectories(Zip, Folder);
            Assert.Equal("folder\nF", ReadStream(folderLast.OpenStream("a.txt")));
            Assert.Equal(new[] { "folder", "F" }, folderLast.ReadLines("a.txt").ToArray());
            // A folder source takes asset names with '\' as well.
            Assert.Equal("folder sub\nC", folderLast.ReadAllText("sub\\c.txt"));
            Assert.Equal(new[] { "folder sub", "C" }, folderLast.ReadLines("sub\\c.txt").ToArray());
            Assert.Equal("folder sub\nC", ReadStream(folderLast.OpenStream("sub\\c.txt")));
        }

        [Fact]
        public void FileNoSourceHolds_GivesNull_ZipNamesCaseSensitive()
        {
            var dirs = new ContentDirectories(Folder, Zip);
            // A name no source holds gives null rather than throwing.
            Assert.Null(dirs.OpenStream("missing.txt"));
            // Upper-case spellings of names the sources hold give null; ReadLines gives null, not
            // an empty sequence.
            Assert.Null(dirs.ReadAllText("SUB/B.TXT"));
            Assert.Null(dirs.ReadLines("A.TXT"));
        }
    }
}
