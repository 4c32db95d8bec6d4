namespace HandPunchServiceManager.ServiceLicenseKey {
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcknowledgeType", Namespace="http://schemas.datacontract.org/2004/07/GalderexLicenseService.Assistants")]
    public enum AcknowledgeType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failure = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TokenFailure = 2,
    }
    
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceLicenseKey.IServiceLicenseKey", SessionMode=System.ServiceModel.SessionMode.Required)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IServiceLicenseKey {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetToken", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetTokenResponse")]
        TokenResponse GetToken(TokenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetToken", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetTokenResponse")]
        System.Threading.Tasks.Task<TokenResponse> GetTokenAsync(TokenRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetLicenseKey", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetLicenseKeyResponse")]
        KeyResponse GetLicenseKey(KeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetLicenseKey", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetLicenseKeyResponse")]
        System.Threading.Tasks.Task<KeyResponse> GetLicenseKeyAsync(KeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/SetLicenseKey", ReplyAction="http://tempuri.org/IServiceLicenseKey/SetLicenseKeyResponse")]
        KeyResponse SetLicenseKey(KeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/SetLicenseKey", ReplyAction="http://tempuri.org/IServiceLicenseKey/SetLicenseKeyResponse")]
        System.Threading.Tasks.Task<KeyResponse> SetLicenseKeyAsync(KeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetEdition", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetEditionResponse")]
        EditionResponse GetEdition(EditionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetEdition", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetEditionResponse")]
        System.Threading.Tasks.Task<EditionResponse> GetEditionAsync(EditionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetAppVersion", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetAppVersionResponse")]
        AppVersionResponse GetAppVersion(AppVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceLicenseKey/GetAppVersion", ReplyAction="http://tempuri.org/IServiceLicenseKey/GetAppVersionResponse")]
        System.Threading.Tasks.Task<AppVersionResponse> GetAppVersionAsync(AppVersionRequest request);
    }
}
