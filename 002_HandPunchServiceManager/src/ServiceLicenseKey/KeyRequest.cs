namespace HandPunchServiceManager.ServiceLicenseKey {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="KeyRequest", Namespace="http://schemas.datacontract.org/2004/07/GalderexLicenseService.Requests")]
    public class KeyRequest : RequestBase {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private LicenseKeyCriteria CriteriaField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private LicenseKey LicenseKeyField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public LicenseKeyCriteria Criteria {
            get {
                return this.CriteriaField;
            }
            set {
                if ((object.ReferenceEquals(this.CriteriaField, value) != true)) {
                    this.CriteriaField = value;
                    this.RaisePropertyChanged("Criteria");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public LicenseKey LicenseKey {
            get {
                return this.LicenseKeyField;
            }
            set {
                if ((object.ReferenceEquals(this.LicenseKeyField, value) != true)) {
                    this.LicenseKeyField = value;
                    this.RaisePropertyChanged("LicenseKey");
                }
            }
        }
    }
}
