/*
 * Reads Burn's package data XML with XmlSerializer into a BootstrapperApplicationData object,
 * whose WixPackageProperties array gets one entry per WixPackageProperties element, in file order.
 * Each package's attributes are kept as raw strings: sizes and yes/no flags are not parsed here,
 * so callers must convert them. Load returns null when the file is missing, so every caller has to
 * check for null before using the result.
 */
using System.IO;
using System.Xml.Serialization;

namespace WixInstallBA
{
    /// <remarks>The package data that Burn writes beside the bootstrapper application (BootstrapperApplicationData.xml).</remarks>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = Namespace)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = Namespace, IsNullable = false)]
    public partial class BootstrapperApplicationData
    {
        /// <summary>
        /// The root element of the file must be in exactly this namespace; otherwise XmlSerializer
        /// rejects the root element and Deserialize throws InvalidOperationException.
        /// </summary>
        private const string Namespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        private BootstrapperApplicationDataWixPackageProperties[] wixPackagePropertiesField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WixPackageProperties")]
        public BootstrapperApplicationDataWixPackageProperties[] WixPackageProperties
        {
            get
            {
                return this.wixPackagePropertiesField;
            }

            set
            {
                this.wixPackagePropertiesField = value;
            }
        }

        /// <summary>
        /// Reads the package data.
        /// </summary>
        /// <param name="path">BootstrapperApplicationData.xml.</param>
        /// <returns>The data; null when the file does not exist.</returns>
        internal static BootstrapperApplicationData Load(string path)
        {
            // Only a missing file gives null. An unreadable file or malformed XML still throws,
            // from the StreamReader or from Deserialize below.
            if (!File.Exists(path))
            {
                return null;
            }

            // The using block closes the file even when deserialization throws.
            using (var reader = new StreamReader(path))
            {
                return (BootstrapperApplicationData)new XmlSerializer(typeof(BootstrapperApplicationData)).Deserialize(reader);
            }
        }
    }

    /// <remarks>A package of the bundle.</remarks>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class BootstrapperApplicationDataWixPackageProperties
    {
        /// <summary>
        /// Holds the package id; each field below keeps its attribute's text exactly as written in
        /// the file.
        /// </summary>
        private string packageField;
        /// <summary>
        /// Permanent and Compressed are flag text, not bools; a caller must interpret the text
        /// itself, for example as "yes" or "no".
        /// </summary>
        private string permanentField;
        private string compressedField;
        /// <summary>
        /// Installed and package sizes stay as text, so a caller must parse them before doing any
        /// arithmetic; a missing attribute leaves the field null.
        /// </summary>
        private string installedSizeField;
        private string packageSizeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Package
        {
            get
            {
                return this.packageField;
            }

            set
            {
                this.packageField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Permanent
        {
            get
            {
                return this.permanentField;
            }

            set
            {
                this.permanentField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Compressed
        {
            get
            {
                return this.compressedField;
            }

            set
            {
                this.compressedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InstalledSize
        {
            get
            {
                return this.installedSizeField;
            }

            set
            {
                this.installedSizeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PackageSize
        {
            get
            {
                return this.packageSizeField;
            }

            set
            {
                this.packageSizeField = value;
            }
        }
    }
}
