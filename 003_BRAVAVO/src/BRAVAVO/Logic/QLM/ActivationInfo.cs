/*
 * Holds a list of activation records, one per computer and key, and converts the whole list to and
 * from an XML string with XmlSerializer. ActivationInfoItem carries the fields of one record as
 * public serializable fields. ActivationInfo owns the list and creates it on the first read of
 * Items. SaveToXmlString and LoadFromXmlString forward to private helpers, and a string written by
 * one can be read back by the other. Neither method reads or writes files; the caller decides
 * where the string is kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace BRAVAVO.Logic.QLM
{
    #region ActivationInfoItem
    /// <summary>
    /// Because ActivationInfo marks its list with XmlElement, each item is written as a repeated
    /// Items element directly under the root. The XmlRoot name here applies only when an item is
    /// serialized on its own.
    /// </summary>
    [ComVisible(false)]
    [XmlRoot("Item")]
    public class ActivationInfoItem
    {
        [XmlElement("ComputerName")]
        public string ComputerName;
        [XmlElement("ComputerID")]
        public string ComputerID;
        [XmlElement("ActivationKey")]
        public string ActivationKey;
        [XmlElement("ComputerKey")]
        public string ComputerKey;
        [XmlElement("ProductVersionMajor")]
        public int ProductVersionMajor;
        [XmlElement("ProductVersionMinor")]
        public int ProductVersionMinor;
        [XmlElement("ActivationDate")]
        public DateTime ActivationDate;
        [XmlElement("UserEmail")]
        public string UserEmail;
        [XmlElement("UserFullName")]
        public string UserFullName;
        [XmlElement("ProductID")]
        public int ProductID;
        [XmlElement("ProductGUIDPersistenceKey")]
        public string ProductGUIDPersistenceKey;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build items while reading. It
        /// fills strings with empty values, numbers with zero and ActivationDate with the local
        /// current time, and deserialization then overwrites each field whose element is present.
        /// </summary>
        public ActivationInfoItem()
        {
            this.Initialize(string.Empty, string.Empty, string.Empty, string.Empty, 0, 0, DateTime.Now, string.Empty, string.Empty, 0, string.Empty);
        }

        /// <summary>
        /// The arguments come in the order key, computer key, id, name, unlike the full
        /// constructor, which starts with the computer name. Initialize receives them reordered, so
        /// callers must follow this signature rather than the field order.
        /// </summary>
        public ActivationInfoItem(string ActivationKey, string ComputerKey, string ComputerID, string ComputerName)
        {
            this.Initialize(ComputerName, ComputerID, ActivationKey, ComputerKey, 0, 0, DateTime.Now, string.Empty, string.Empty, 0, string.Empty);
        }

        public ActivationInfoItem(string ComputerName, string ComputerID, string ActivationKey, string ComputerKey, int ProductVersionMajor, int ProductVersionMinor, DateTime ActivationDate, string UserEmail, string UserFullName, int ProductID, string ProductGUIDPersistenceKey)
        {
            this.Initialize(ComputerName, ComputerID, ActivationKey, ComputerKey, ProductVersionMajor, ProductVersionMinor, ActivationDate, UserEmail, UserFullName, ProductID, ProductGUIDPersistenceKey);
        }

        private void Initialize(string computerName, string computerId, string activationKey, string computerKey, int versionMajor, int versionMinor, DateTime activationDate, string userEmail, string userFullName, int productId, string productGuidPersistenceKey)
        {
            ComputerName = computerName;
            ComputerID = computerId;
            ActivationKey = activationKey;
            ComputerKey = computerKey;
            ProductVersionMajor = versionMajor;
            ProductVersionMinor = versionMinor;
            ActivationDate = activationDate;
            UserEmail = userEmail;
            UserFullName = userFullName;
            ProductID = productId;
            ProductGUIDPersistenceKey = productGuidPersistenceKey;
        }
    }
    #endregion

    #region ActivationInfo
    [ComVisible(false)]
    public class ActivationInfo
    {
        /// <summary>
        /// List of computers accessing this application.
        /// </summary>
        [XmlElement("Items")]
        public List<ActivationInfoItem> m_Items;

        /// <summary>
        /// Base Constructor
        /// </summary>
        public ActivationInfo()
        {

        }
        /// <summary>
        /// Gets the list of machines which have the product activated.
        /// </summary>
        public IList<ActivationInfoItem> Items
        {
            get
            {
                // A list absent from the XML leaves the field null after deserialization, so the
                // getter creates an empty list here and callers never receive null.
                if (m_Items == null)
                {
                    m_Items = new List<ActivationInfoItem>();
                }
                return m_Items;
            }
        }

        /// <summary>
        /// Serialize the Activation Info to XML string.
        /// </summary>
        public string SaveToXmlString()
        {
            return SaveToXmlString(this);
        }

        /// <summary>
        /// Serialize the Activation Info to XML string.
        /// </summary>
        /// <param name="info">ActivationInfo object to serialize.</param>
        public static string SaveToXmlString(ActivationInfo info)
        {
            return SerializeToXml(info);
        }

        /// <summary>
        /// serialize object to an xmlstring
        /// </summary>
        private static string SerializeToXml(ActivationInfo info)
        {
            // The writer keeps the XML declaration and indents child elements, so the output is
            // multi-line text.
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Encoding = Encoding.UTF8;
            xmlWriterSettings.OmitXmlDeclaration = false;
            xmlWriterSettings.Indent = true;
            StringBuilder stringBuilder = new StringBuilder();
            using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, xmlWriterSettings))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ActivationInfo));
                XmlSerializerNamespaces xmlSerializerNamespaces = new XmlSerializerNamespaces();
                // Registering an empty prefix for the empty namespace stops the serializer from
                // adding the default xsi and xsd namespace declarations to the root element.
                xmlSerializerNamespaces.Add(string.Empty, string.Empty);
                xmlSerializer.Serialize(xmlWriter, info, xmlSerializerNamespaces);
            }
            // The using block has already disposed the writer, which flushes any buffered text
            // into the StringBuilder before it is read.
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Deserialize the Activation Info from XML string.
        /// </summary>
        /// <param name="xml">XML string to deserialize.</param>
        public static ActivationInfo LoadFromXmlString(string xml)
        {
            return DeserializeFromXml(xml);
        }

        /// <summary>
        /// deserialize object from an xml string
        /// </summary>
        private static ActivationInfo DeserializeFromXml(string xml)
        {
            ActivationInfo activationInfo = null;
            // Malformed XML or an unexpected root element makes Deserialize throw
            // InvalidOperationException, which is not caught here and reaches the caller.
            using (StringReader stringReader = new StringReader(xml))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ActivationInfo));
                activationInfo = (ActivationInfo)xmlSerializer.Deserialize(stringReader);
            }
            return activationInfo;
        }
    }
    #endregion

}
