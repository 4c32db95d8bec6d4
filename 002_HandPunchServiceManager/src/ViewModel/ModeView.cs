/*
 * Internal two-value enum that separates adding a device from editing one; AddDevice is the
 * default, 0.
 */
namespace HandPunchServiceManager.ViewModel
{
	internal enum ModeView
	{
		AddDevice,
		EditDevice
	}
}
