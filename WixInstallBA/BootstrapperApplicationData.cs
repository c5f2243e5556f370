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
        private const string Namespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        private BootstrapperApplicationDataWixPackageProperties[] wixPackagePropertiesField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("WixPackageProperties")]
        public BootstrapperApplicationDataWixPackageProperties[] WixPackageProperties
        {
            get { return this.wixPackagePropertiesField; }
            set { this.wixPackagePropertiesField = value; }
        }

        /// <summary>
        /// Reads the package data.
        /// </summary>
        /// <param name="path">BootstrapperApplicationData.xml.</param>
        /// <returns>The data; null when the file does not exist.</returns>
        internal static BootstrapperApplicationData Load(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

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
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Package { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Permanent { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Compressed { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InstalledSize { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PackageSize { get; set; }
    }
}
