/*
 * Stores user-scoped settings in one XML file under the user's application data folder, in place
 * of the base provider's own files. Saving rebuilds the whole file, with one element per non-empty
 * user-scoped value under a root named after the product. Loading starts every property from its
 * default and fills in those whose elements are found. Both directions use ApplicationName and
 * IsRoamingSetting, so the file path, root element and filter must stay in step.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.IO;
using System.Xml;
using Localization;

namespace Support
{
    internal class XmlSettingsProvider : LocalFileSettingsProvider
    {
        /// <summary>
        /// Computed on each access by combining the roaming application data folder with the
        /// SettingsFileName resource.
        /// </summary>
        public static string GetSettingsFilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), string.Format(ResourceStrings.SettingsFileName())); }
        }

        public override string ApplicationName
        {
            // The product name from the executing assembly's version info names the root element
            // in both directions. A file written under a different name fails the root check on
            // load.
            get { return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName; }
            // Assignments are ignored, so the name cannot be changed by configuration.
            set { }
        }

        public override void Initialize(string name, NameValueCollection col)
        {
            // The base is initialized with the product name instead of the given provider name.
            base.Initialize(ApplicationName, col);
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection propvals)
        {

            // Creates the folder on first save. XmlTextWriter then replaces any existing file,
            // writing UTF-16 text.
            string p = Path.GetDirectoryName(GetSettingsFilePath);
            if (!Directory.Exists(p))
                Directory.CreateDirectory(p);

            using (XmlTextWriter writer = new XmlTextWriter(GetSettingsFilePath, System.Text.Encoding.Unicode))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(ApplicationName);

                foreach (SettingsPropertyValue value in propvals)
                {
                    // Only user-scoped properties are written. All others are skipped and are not
                    // stored in this file.
                    if (!IsRoamingSetting(value.Property))
                        continue;

                    // Mono counts a default collection changed in place as still default and
                    // serializes nothing for it; assigning the value back marks it changed.
                    if (value.IsDirty)
                        value.PropertyValue = value.PropertyValue;

                    // Null and empty values are omitted, so they come back as defaults on load (an
                    // empty element would stop the reader).
                    if (value.SerializedValue == null || value.SerializedValue.Equals(string.Empty))
                        continue;

                    writer.WriteStartElement(value.Name);
                    writer.WriteValue(value.SerializedValue);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection props)
        {
            SettingsPropertyValueCollection vals = new SettingsPropertyValueCollection();
            foreach (SettingsProperty prop in props)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(prop);
                // Each value starts clean and unread, so a property missing from the file returns
                // its default when accessed.
                value.IsDirty = false;
                vals.Add(value);
            }

            // With no file yet, every property keeps its default.
            if (!File.Exists(GetSettingsFilePath))
                return vals;

            using (XmlTextReader reader = new XmlTextReader(GetSettingsFilePath))
            {
                // DTDs are ignored and no external resources are resolved while reading.
                reader.DtdProcessing = DtdProcessing.Ignore;
                reader.XmlResolver = null;
                // The root must match ApplicationName. A mismatch throws out of this method,
                // because it lies outside the per-element catch.
                reader.ReadStartElement(ApplicationName);
                // Elements are read in file order and matched to the properties by name, so an
                // element of no user-scoped property is skipped and the order does not matter.
                while (reader.IsStartElement())
                {
                    SettingsPropertyValue value = vals[reader.Name];
                    if (value == null || !IsRoamingSetting(value.Property))
                    {
                        reader.Skip();
                        continue;
                    }

                    // A property without an element, or whose element cannot be read, keeps its
                    // default.
                    try
                    {
                        reader.ReadStartElement(value.Name);
                        // The raw content is stored as SerializedValue and Deserialized is
                        // cleared, so the settings base converts it to the property type on first
                        // access.
                        value.SerializedValue = reader.ReadContentAsObject();
                        value.Deserialized = false;
                        reader.ReadEndElement();
                    }
                    catch (XmlException)
                    {
                    }
                }
                reader.ReadEndElement();
            }

            return vals;
        }


        /// <summary>
        /// Returns true when any attribute of the property has exactly the type
        /// UserScopedSettingAttribute. Subclasses do not match, because the types are compared for
        /// equality.
        /// </summary>
        private bool IsRoamingSetting(SettingsProperty p)
        {
            foreach (System.Collections.DictionaryEntry entry in p.Attributes)
            {
                Attribute attr = (Attribute)entry.Value;
                if (attr.GetType() == typeof(UserScopedSettingAttribute))
                    return true;
            }
            return false;
        }
    }
    

  }
