using System;
using System.IO;

namespace BRAVAVO.Logic
{
    public static class FileSystemUtility
    {
        /// <summary>
        /// The add-in's own temp folder, created on access; its content is removed on quit.
        /// </summary>
        public static string TempPath
        {
            get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "BRAVAVO")).FullName; }
        }

        /// <summary>
        /// A new path in TempPath that does not exist yet, usable as a file or a folder.
        /// </summary>
        public static string GetTempFileName(string extension = null)
        {
            return Path.Combine(TempPath, Guid.NewGuid().ToString("N") + extension);
        }
    }
}
