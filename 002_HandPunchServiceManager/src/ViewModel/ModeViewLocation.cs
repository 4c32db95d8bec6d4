/*
 * Internal two-value enum that separates adding a location from editing one; AddLocation is the
 * default, 0.
 */
namespace HandPunchServiceManager.ViewModel
{
	internal enum ModeViewLocation
	{
		AddLocation,
		EditLocation
	}
}
