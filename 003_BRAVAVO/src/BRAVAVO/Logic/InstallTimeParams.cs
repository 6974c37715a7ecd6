using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;

namespace BRAVAVO.Logic
{
    /// <summary>
    /// Settings given to the installer: it writes them as "Name=value" lines to PatchLocation, and
    /// the add-in applies them once, at its next start.
    /// </summary>
    public static class InstallTimeParams
    {
        public static string BRAVAVOProgramDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BRAVAVO");

        public static string PatchLocation
        {
            get { return Path.Combine(BRAVAVOProgramDataDir, "InstallTimeParams.txt"); }
        }

        /// <summary>
        /// Applies the patch file to the settings, saves them and deletes the file. The installer's
        /// warning names are mapped onto the settings they stand for.
        /// </summary>
        public static void ApplyPatchFile()
        {
            if (!File.Exists(PatchLocation))
                return;
            foreach (string line in File.ReadAllLines(PatchLocation))
            {
                int i = line.IndexOf('=');
                if (i <= 0)
                    continue;
                string name = line.Substring(0, i).Trim(), value = line.Substring(i + 1).Trim();
                switch (name)
                {
                    case "WarnMDCFailure": name = "WarnMDCInvalid"; break;
                    case "WarnMissingMDC": name = "WarnNoMDC"; break;
                    case "WarnSigFailure": name = "WarnSignatureInvalid"; break;
                    case "WarnMissingSig": name = "WarnNoSignature"; break;
                }
                Type type = Options.Default.Properties[name].PropertyType;
                if (type == typeof(StringCollection))
                {
                    StringCollection servers = new StringCollection();
                    servers.AddRange(value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
                    Options.Default[name] = servers;
                }
                else
                    Options.Default[name] = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            }
            Options.Default.Save();
            File.Delete(PatchLocation);
        }
    }
}
