using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;

namespace BRAVAVO
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.2.0.0")]
    [SettingsProvider(typeof(Support.XmlSettingsProvider))]
	internal sealed class Options : ApplicationSettingsBase
    {
        private static Options defaultInstance = (Options)System.Configuration.ApplicationSettingsBase.Synchronized(new Options());

        public static Options Default => defaultInstance;

        [DefaultSettingValue("True")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public bool CheckForUpdatesOnStart
        {
            get
            {
                return (bool)this["CheckForUpdatesOnStart"];
            }
            set
            {
                this["CheckForUpdatesOnStart"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        [DebuggerNonUserCode]
        public string LastValidKey
        {
            get
            {
                return (string)this["LastValidKey"];
            }
            set
            {
                this["LastValidKey"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool RememberPassphrase
        {
            get
            {
                return (bool)this["RememberPassphrase"];
            }
            set
            {
                this["RememberPassphrase"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("5")]
        public int RememberPassphraseMinutes
        {
            get
            {
                return (int)this["RememberPassphraseMinutes"];
            }
            set
            {
                this["RememberPassphraseMinutes"] = value;
            }
        }

        [DefaultSettingValue("False")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public bool AlwaysEncrypt
        {
            get
            {
                return (bool)this["AlwaysEncrypt"];
            }
            set
            {
                this["AlwaysEncrypt"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool AlwaysSign
        {
            get
            {
                return (bool)this["AlwaysSign"];
            }
            set
            {
                this["AlwaysSign"] = value;
            }
        }

        [DefaultSettingValue("False")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public bool SendMultipartMessageAsAttachment
        {
            get
            {
                return (bool)this["SendMultipartMessageAsAttachment"];
            }
            set
            {
                this["SendMultipartMessageAsAttachment"] = value;
            }
        }

        [DefaultSettingValue("True")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public bool AutoImportKeysWhenReceived
        {
            get
            {
                return (bool)this["AutoImportKeysWhenReceived"];
            }
            set
            {
                this["AutoImportKeysWhenReceived"] = value;
            }
        }

        [DebuggerNonUserCode]
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RefreshKeysOnStartup
        {
            get
            {
                return (bool)this["RefreshKeysOnStartup"];
            }
            set
            {
                this["RefreshKeysOnStartup"] = value;
            }
        }

        [DefaultSettingValue("False")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public bool EncryptSentWithSendersKey
        {
            get
            {
                return (bool)this["EncryptSentWithSendersKey"];
            }
            set
            {
                this["EncryptSentWithSendersKey"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool KeyManagementDisplayPublic
        {
            get
            {
                return (bool)this["KeyManagementDisplayPublic"];
            }
            set
            {
                this["KeyManagementDisplayPublic"] = value;
            }
        }

        [DefaultSettingValue("True")]
        [DebuggerNonUserCode]
        [UserScopedSetting]
        public bool KeyManagementDisplayPairs
        {
            get
            {
                return (bool)this["KeyManagementDisplayPairs"];
            }
            set
            {
                this["KeyManagementDisplayPairs"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        [DebuggerNonUserCode]
        public bool KeyManagementDisplayRevoked
        {
            get
            {
                return (bool)this["KeyManagementDisplayRevoked"];
            }
            set
            {
                this["KeyManagementDisplayRevoked"] = value;
            }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        [UserScopedSetting]
        public bool KeyManagementDisplayExpired
        {
            get
            {
                return (bool)this["KeyManagementDisplayExpired"];
            }
            set
            {
                this["KeyManagementDisplayExpired"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        [DebuggerNonUserCode]
        public bool FirstUse
        {
            get
            {
                return (bool)this["FirstUse"];
            }
            set
            {
                this["FirstUse"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool WarnNoSignature
        {
            get
            {
                return (bool)this["WarnNoSignature"];
            }
            set
            {
                this["WarnNoSignature"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool WarnSignatureInvalid
        {
            get
            {
                return (bool)this["WarnSignatureInvalid"];
            }
            set
            {
                this["WarnSignatureInvalid"] = value;
            }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        [UserScopedSetting]
        public bool WarnNoMDC
        {
            get
            {
                return (bool)this["WarnNoMDC"];
            }
            set
            {
                this["WarnNoMDC"] = value;
            }
        }

        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        [UserScopedSetting]
        public bool WarnMDCInvalid
        {
            get
            {
                return (bool)this["WarnMDCInvalid"];
            }
            set
            {
                this["WarnMDCInvalid"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool ProtectSubject
        {
            get
            {
                return (bool)this["ProtectSubject"];
            }
            set
            {
                this["ProtectSubject"] = value;
            }
        }

        [DebuggerNonUserCode]
        [UserScopedSetting]
        [DefaultSettingValue("Encrypted Subject")]
        public string SubjectReplacementString
        {
            get
            {
                return (string)this["SubjectReplacementString"];
            }
            set
            {
                this["SubjectReplacementString"] = value;
            }
        }

        [DefaultSettingValue("https://pgp.mit.edu")]
        [UserScopedSetting]
        [DebuggerNonUserCode]
        public string DefaultKeyServer
        {
            get
            {
                return (string)this["DefaultKeyServer"];
            }
            set
            {
                this["DefaultKeyServer"] = value;
            }
        }

        [UserScopedSetting]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n  <string>https://pgp.mit.edu</string>\r\n  <string>https://pgpkeys.eu</string>\r\n  <string>https://keyserver.ubuntu.com</string>\r\n  <string>https://pgp.gnd.pw</string>\r\n  <string>https://pgpkeys.eu</string>\r\n  <string>https://keyserver.escomposlinux.org</string>\r\n  <string>https://keys.nicemail.eu</string>\r\n</ArrayOfString>")]
        [DebuggerNonUserCode]
        public StringCollection KeyServers
        {
            get
            {
                return (StringCollection)this["KeyServers"];
            }
            set
            {
                this["KeyServers"] = value;
            }
        }
    }
}
