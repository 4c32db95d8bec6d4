/*
 * Licensing contract where activation and key checks are asynchronous, but CheckCorrectEdition
 * synchronously judges one key block passed as a string.
 */
using HandPunchServiceManager.ServiceLicenseKey;
using System.Threading.Tasks;

namespace HandPunchServiceManager.Services
{
	public interface ILicensingService
	{
		Task<string> ActivationKeyAsync(string key);

		Task<KeyResponse> CheckKeyAsync(string encodedAppId);

		bool CheckCorrectEdition(string thirdBlockKey);
	}
}
