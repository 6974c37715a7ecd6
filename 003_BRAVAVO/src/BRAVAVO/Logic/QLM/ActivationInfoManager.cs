using System;
using System.IO;

namespace BRAVAVO.Logic.QLM
{
    /// <summary>
    /// Loads the activation record from its file (a missing file gives an empty record) and
    /// saves it back on Dispose.
    /// </summary>
    internal class ActivationInfoManager : IDisposable
    {
        private readonly string m_FilePath;

        public ActivationInfoManager(string filePath)
        {
            m_FilePath = filePath;
            Info = File.Exists(filePath) ? ActivationInfo.LoadFromXmlString(File.ReadAllText(filePath)) : new ActivationInfo();
        }

        public ActivationInfo Info { get; private set; }

        public void Dispose()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_FilePath));
            File.WriteAllText(m_FilePath, Info.SaveToXmlString());
        }
    }
}
