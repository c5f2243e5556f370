namespace UsersAddedPackageInstaller
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class Results {
        
        private System.Collections.Generic.List<ResultsPackage> packageField;
        public Results()
        {
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Package")]
        public System.Collections.Generic.List<ResultsPackage> Package {
            get {
                return this.packageField;
            }
            set {
                this.packageField = value;
            }
        }
    }
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class ResultsPackage {
        
        private string nameField;        
        private string versionField;        
        private string sourceField;        
        private string installStatusField;
        
        private string installLogLocField = "";
        
        private string remarksField = "";

        public ResultsPackage()
        {
        }

        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <remarks/>
        public string Source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }
        
        /// <remarks/>
        public string InstallStatus {
            get {
                return this.installStatusField;
            }
            set {
                this.installStatusField = value;
            }
        }

        /// <remarks/>
        public string InstallLogLoc {
            get {
                return this.installLogLocField;
            }
            set {
                this.installLogLocField = value;
            }
        }
        
        /// <remarks/>
        public string Remarks {
            get {
                return this.remarksField;
            }
            set {
                this.remarksField = value;
            }
        }
    }
}
