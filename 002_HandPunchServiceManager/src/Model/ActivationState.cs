/*
 * Activation outcomes taken by INavigationService.ShowFirstWindow; Trial is 0, the default value.
 */
namespace HandPunchServiceManager.Model
{
	public enum ActivationState
	{
		Trial,
		License,
		LicenseIsCorrupted,
		AllDevicesAreActivated,
		NotActivated
	}
}
