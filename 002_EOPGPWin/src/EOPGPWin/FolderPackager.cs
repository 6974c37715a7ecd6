using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BRAVAVO.Logic;
using ICSharpCode.SharpZipLib.Tar;

namespace EOPGPWin
{
    /// <summary>
    /// Plain tar, through SharpZipLib. A tar holds one top folder named like the tar, so
    /// extracting "x.tar" into a folder makes the folder "x" there.
    /// </summary>
    public static class FolderPackager
    {
        public const string TarExt = ".tar";

        /// <summary>
        /// A temporary tar of all paths, named after the folder of the first one; a lone folder's
        /// tar is the folder itself, named after it.
        /// </summary>
        public static string TarPaths(List<string> paths)
        {
            bool lone = paths.Count == 1 && Directory.Exists(paths[0]);
            string name = Path.GetFileName(lone ? paths[0].TrimEnd(Path.DirectorySeparatorChar) : Path.GetDirectoryName(paths[0]));
            string tarPath = Path.Combine(FileSystemUtility.TempPath, name + TarExt);
            using (TarOutputStream tar = new TarOutputStream(File.Create(tarPath), Encoding.UTF8))
            {
                Add(tar, lone ? paths[0] : null, name);
                foreach (string p in paths.Skip(lone ? 1 : 0))
                    Add(tar, p, name + "/" + Path.GetFileName(p));
            }
            return tarPath;
        }

        public static void TarFolder(string tarPath, string folderPath)
        {
            using (TarOutputStream tar = new TarOutputStream(File.Create(tarPath), Encoding.UTF8))
                Add(tar, folderPath, Path.GetFileName(folderPath.TrimEnd(Path.DirectorySeparatorChar)));
        }

        public static void ExtractTar(string tarPath, string destinationDir)
        {
            using (TarArchive tar = TarArchive.CreateInputTarArchive(File.OpenRead(tarPath), Encoding.UTF8))
                tar.ExtractContents(destinationDir);
        }

        static void Add(TarOutputStream tar, string path, string name)
        {
            bool folder = path == null || Directory.Exists(path);
            TarEntry entry = TarEntry.CreateTarEntry(folder ? name.TrimEnd('/') + "/" : name);
            entry.Size = folder ? 0 : new FileInfo(path).Length;
            entry.TarHeader.Mode = folder ? 493 : 420;
            tar.PutNextEntry(entry);
            if (!folder)
                using (FileStream f = File.OpenRead(path))
                    f.CopyTo(tar);
            tar.CloseEntry();
            if (path != null && folder)
                foreach (string p in Directory.GetFileSystemEntries(path))
                    Add(tar, p, name + "/" + Path.GetFileName(p));
        }
    }
}
