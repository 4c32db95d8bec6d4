/*
 * Calls a remote license web service over WCF to activate a key and to check an existing one. The
 * public async methods run on a task, fetch an access token first if none is held, then build a
 * KeyRequest through PrepareRequest, which stamps a fresh RequestId, the client tag and the token
 * and sets an outgoing header. Every response must echo the RequestId as its CorrelationId, and a
 * token failure refreshes the token and resends. The client and the token are instance state
 * shared by all calls, and the constructor creates the client.
 */
using HandPunchServiceManager.Messages;
using HandPunchServiceManager.Protector;
using HandPunchServiceManager.ServiceLicenseKey;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace HandPunchServiceManager.Services
{
    public class LicensingService : ILicensingService
    {
        /// <summary>
        /// Flag values are powers of two, so All combines them as 1 + 2 + 4 = 7.
        /// </summary>
        [Flags]
        private enum Validate
        {
            ClientTag = 1,
            AccessToken = 2,
            UserCredentials = 4,
            All = ClientTag + AccessToken + UserCredentials,
        }

        private ServiceLicenseKeyClient _Client;
        private string _AccessToken;

        private const string _ClientTag = "CLIENT_TAG_PLACEHOLDER";
        private const string WEBSERVICE_URL = "http://licenses.example/licenseservice/ServiceImplementation/ServiceLicenseKey.svc";

        public Task<string> ActivationKeyAsync(string key)
        {
            return Task.Factory.StartNew<string>(() =>
            {
                if (_AccessToken == null)
                    GetToken();

                return ActivationKey(key);
            });
        }

        /// <summary>
        /// attempt counts token refreshes: it starts at 0 and each TokenFailure retries with one
        /// more, so at most three requests go out; a third token failure recurses with 3 and throws
        /// before sending.
        /// </summary>
        private string ActivationKey(string key, int attempt = 0)
        {
            if (attempt == 3) throw new Exception("Call to ActivationKey failed after 3 attempts");

            var crypto = new Crypto();
            string hardwareId = HelperHardwareId.GetHardwareId();

            var request = PrepareRequest(new KeyRequest());
            request.Criteria = new LicenseKeyCriteria
            {
                Key = crypto.EncryptString(key),
                HardwareId = crypto.EncryptString(hardwareId),
            };
            request.Action = "ActivationKey";

            // A faulted WCF client cannot be reused, so a new one is built before sending.
            if (_Client.State == CommunicationState.Faulted)
                InitializeWebServiceClient();

            KeyResponse response = _Client.SetLicenseKey(request);

            if (!Correlate(request, response))
            {
                throw new Exception("RequestId and CorrelationId do not match.");
            }
            if (response.Acknowledge == AcknowledgeType.TokenFailure)
            {
                GetToken();
                return ActivationKey(key, ++attempt);
            }
            if (response.Acknowledge == AcknowledgeType.Failure)
                throw new Exception(response.Message);

            // The decrypted code must hold at least four underscore-separated parts or indexing
            // throws, and the fourth must equal the current token; for "A_B_C_T" with token "T"
            // and a success message the result is "A_B_C".
            string[] activationCode = crypto.DecryptString(response.ActivationCode).Split('_');

            if (activationCode[3] == _AccessToken)
            {
                if (response.Message == MessagesApp.SuccessfullyRegistered)
                    return $"{activationCode[0]}_{activationCode[1]}_{activationCode[2]}";
                else throw new Exception("Activation key failed ");
            }
            else throw new Exception("Invalid or expired AccessToken.");
        }

        public Task<KeyResponse> CheckKeyAsync(string encodedAppId)
        {
            return Task.Factory.StartNew(() =>
            {
                if (_AccessToken == null)
                    GetToken();

                return CheckKey(encodedAppId);
            });
        }

        private KeyResponse CheckKey(string encodedAppId, int attempt = 0)
        {
            if (attempt == 3) throw new Exception("Call to CheckKey failed after 3 attempts");

            var crypto = new Crypto();
            string hardwareId = HelperHardwareId.GetHardwareId();

            var request = PrepareRequest(new KeyRequest());
            // The application id is sent as given, while the hardware id is encrypted as in
            // ActivationKey.
            request.Criteria = new LicenseKeyCriteria
            {
                EncodedApplicationId = encodedAppId,
                HardwareId = crypto.EncryptString(hardwareId),
            };
            request.Action = "CheckKey";

            if (_Client.State == CommunicationState.Faulted)
                InitializeWebServiceClient();

            KeyResponse response = _Client.SetLicenseKey(request);

            if (!Correlate(request, response))
            {
                throw new Exception("RequestId and CorrelationId do not match.");
            }
            if (response.Acknowledge == AcknowledgeType.TokenFailure)
            {
                GetToken();
                return CheckKey(encodedAppId, ++attempt);
            }
            if (response.Acknowledge == AcknowledgeType.Failure)
                throw new Exception(response.Message);

            // Unlike ActivationKey, the whole response goes back to the caller to inspect.
            return response;
        }

        public LicensingService()
        {
            InitializeWebServiceClient();
        }

        private void InitializeWebServiceClient()
        {
            var noneSecurity = new WSHttpBinding(SecurityMode.None, true);
            var endpointUrl = new EndpointAddress(WEBSERVICE_URL);
            _Client = new ServiceLicenseKeyClient(noneSecurity, endpointUrl);
        }

        private void GetToken()
        {
            try
            {
                // On the first call _AccessToken is still null, so the token request carries no
                // token in its body.
                var request = PrepareRequest(new TokenRequest());
                TokenResponse response = _Client.GetToken(request);

                if (!Correlate(request, response))
                {
                    throw new Exception("RequestId and CorrelationId do not match.");
                }
                if (response.Acknowledge == AcknowledgeType.Failure)
                    throw new Exception(response.Message);

                _AccessToken = response.AccessToken;
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Generic over RequestBase so key and token requests share the same stamping; the new GUID
        /// gives each request an id that Correlate later compares with the response.
        /// </summary>
        private T PrepareRequest<T>(T request) where T : RequestBase
        {
            request.RequestId = Guid.NewGuid().ToString();
            request.ClientTag = _ClientTag;
            request.AccessToken = _AccessToken;

            FillHeader();
            return request;
        }

        private void FillHeader()
        {
            // Creating the scope makes it the current operation context on this thread, so the
            // header added below goes with the next call made on _Client from the same thread;
            // clearing first leaves only this one header.
            OperationContextScope scope = new OperationContextScope(_Client.InnerChannel);
            var crypto = new Crypto();

            MessageHeader header = MessageHeader.CreateHeader("SecurityService", "HandPunchLicensing", crypto.EncryptString(_AccessToken));
            OperationContext.Current.OutgoingMessageHeaders.Clear();
            OperationContext.Current.OutgoingMessageHeaders.Add(header);
        }

        private bool Correlate(RequestBase request, ResponseBase response)
        {
            return request.RequestId == response.CorrelationId;
        }

        public bool CheckCorrectEdition(string thirdBlockKey)
        {
            // Remove(3) keeps the first three characters and Remove(0, 1) drops the first, leaving
            // characters 1 and 2: "XA1QZ" becomes "A1" and matches. A string shorter than three
            // characters throws.
            var edition = thirdBlockKey.Remove(3).Remove(0, 1);

            return "A1" == edition;
        }
    }
}
