using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BRAVAVO.Logic;

namespace EOPGPWin
{
    /// <summary>
    /// Plain tar (ustar, GNU long names). A tar holds one top folder named like the tar, so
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
            using (FileStream tar = File.Create(tarPath))
            {
                Add(tar, lone ? paths[0] : null, name);
                foreach (string p in paths.Skip(lone ? 1 : 0))
                    Add(tar, p, name + "/" + Path.GetFileName(p));
                tar.Write(new byte[1024], 0, 1024);
            }
            return tarPath;
        }

        public static void TarFolder(string tarPath, string folderPath)
        {
            using (FileStream tar = File.Create(tarPath))
            {
                Add(tar, folderPath, Path.GetFileName(folderPath.TrimEnd(Path.DirectorySeparatorChar)));
                tar.Write(new byte[1024], 0, 1024);
            }
        }

        public static void ExtractTar(string tarPath, string destinationDir)
        {
            using (FileStream tar = File.OpenRead(tarPath))
            {
                byte[] h = new byte[512];
                string longName = null;
                while (tar.Read(h, 0, 512) == 512 && h[0] != 0)
                {
                    string name = longName ?? Encoding.UTF8.GetString(h, 0, 100).TrimEnd('\0');
                    long size = Convert.ToInt64(Encoding.ASCII.GetString(h, 124, 12).Trim('\0', ' '), 8);
                    longName = null;
                    string path = Path.Combine(destinationDir, name);
                    if (h[156] == 'L')
                    {
                        MemoryStream n = new MemoryStream();
                        Copy(tar, n, size);
                        longName = Encoding.UTF8.GetString(n.ToArray()).TrimEnd('\0');
                    }
                    else if (h[156] == '5')
                        Directory.CreateDirectory(path);
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (FileStream f = File.Create(path))
                            Copy(tar, f, size);
                    }
                    tar.Position += (512 - size % 512) % 512;
                }
            }
        }

        static void Add(Stream tar, string path, string name)
        {
            if (path == null || Directory.Exists(path))
            {
                Header(tar, name.TrimEnd('/') + "/", '5', 0);
                if (path != null)
                    foreach (string p in Directory.GetFileSystemEntries(path))
                        Add(tar, p, name + "/" + Path.GetFileName(p));
                return;
            }
            using (FileStream f = File.OpenRead(path))
            {
                Header(tar, name, '0', f.Length);
                f.CopyTo(tar);
                Pad(tar, f.Length);
            }
        }

        static void Header(Stream tar, string name, char type, long size)
        {
            byte[] n = Encoding.UTF8.GetBytes(name);
            if (n.Length > 100)
            {
                Header(tar, "././@LongLink", 'L', n.Length);
                tar.Write(n, 0, n.Length);
                Pad(tar, n.Length);
            }
            byte[] h = new byte[512];
            Array.Copy(n, h, Math.Min(n.Length, 100));
            Octal(h, 100, 8, type == '5' ? 493 : 420);
            Octal(h, 108, 8, 0);
            Octal(h, 116, 8, 0);
            Octal(h, 124, 12, size);
            Octal(h, 136, 12, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            h[156] = (byte)type;
            Encoding.ASCII.GetBytes("ustar\000", 0, 8, h, 257);
            for (int i = 148; i < 156; i++)
                h[i] = 32;
            Octal(h, 148, 7, h.Sum(b => (long)b));
            tar.Write(h, 0, 512);
        }

        static void Octal(byte[] h, int at, int length, long value)
        {
            Encoding.ASCII.GetBytes(Convert.ToString(value, 8).PadLeft(length - 1, '0'), 0, length - 1, h, at);
            h[at + length - 1] = 0;
        }

        static void Pad(Stream tar, long size)
        {
            tar.Write(new byte[512], 0, (int)((512 - size % 512) % 512));
        }

        static void Copy(Stream from, Stream to, long size)
        {
            byte[] buf = new byte[81920];
            for (int n; size > 0 && (n = from.Read(buf, 0, (int)Math.Min(buf.Length, size))) > 0; size -= n)
                to.Write(buf, 0, n);
        }
    }
}
