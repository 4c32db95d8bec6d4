namespace HandPunchServiceManager.ServiceLicenseKey {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IServiceLicenseKeyChannel : HandPunchServiceManager.ServiceLicenseKey.IServiceLicenseKey, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServiceLicenseKeyClient : System.ServiceModel.ClientBase<HandPunchServiceManager.ServiceLicenseKey.IServiceLicenseKey>, HandPunchServiceManager.ServiceLicenseKey.IServiceLicenseKey {
        
        public ServiceLicenseKeyClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public HandPunchServiceManager.ServiceLicenseKey.TokenResponse GetToken(HandPunchServiceManager.ServiceLicenseKey.TokenRequest request) {
            return base.Channel.GetToken(request);
        }
        
        public System.Threading.Tasks.Task<HandPunchServiceManager.ServiceLicenseKey.TokenResponse> GetTokenAsync(HandPunchServiceManager.ServiceLicenseKey.TokenRequest request) {
            return base.Channel.GetTokenAsync(request);
        }
        
        public HandPunchServiceManager.ServiceLicenseKey.KeyResponse GetLicenseKey(HandPunchServiceManager.ServiceLicenseKey.KeyRequest request) {
            return base.Channel.GetLicenseKey(request);
        }
        
        public System.Threading.Tasks.Task<HandPunchServiceManager.ServiceLicenseKey.KeyResponse> GetLicenseKeyAsync(HandPunchServiceManager.ServiceLicenseKey.KeyRequest request) {
            return base.Channel.GetLicenseKeyAsync(request);
        }
        
        public HandPunchServiceManager.ServiceLicenseKey.KeyResponse SetLicenseKey(HandPunchServiceManager.ServiceLicenseKey.KeyRequest request) {
            return base.Channel.SetLicenseKey(request);
        }
        
        public System.Threading.Tasks.Task<HandPunchServiceManager.ServiceLicenseKey.KeyResponse> SetLicenseKeyAsync(HandPunchServiceManager.ServiceLicenseKey.KeyRequest request) {
            return base.Channel.SetLicenseKeyAsync(request);
        }
        
        public HandPunchServiceManager.ServiceLicenseKey.EditionResponse GetEdition(HandPunchServiceManager.ServiceLicenseKey.EditionRequest request) {
            return base.Channel.GetEdition(request);
        }
        
        public System.Threading.Tasks.Task<HandPunchServiceManager.ServiceLicenseKey.EditionResponse> GetEditionAsync(HandPunchServiceManager.ServiceLicenseKey.EditionRequest request) {
            return base.Channel.GetEditionAsync(request);
        }
        
        public HandPunchServiceManager.ServiceLicenseKey.AppVersionResponse GetAppVersion(HandPunchServiceManager.ServiceLicenseKey.AppVersionRequest request) {
            return base.Channel.GetAppVersion(request);
        }
        
        public System.Threading.Tasks.Task<HandPunchServiceManager.ServiceLicenseKey.AppVersionResponse> GetAppVersionAsync(HandPunchServiceManager.ServiceLicenseKey.AppVersionRequest request) {
            return base.Channel.GetAppVersionAsync(request);
        }
    }
}
