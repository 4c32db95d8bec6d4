/*
 * Status codes where the binary literal 0b0110_1111 equals 111 and None is 222, which keeps all
 * five values distinct.
 */
namespace HandPunchServiceManager.Model
{
	public enum DeviceUserStatus
	{
		Ready = 0,
		Pending = 1,
		Error = 2,
		PendingEnrollmentOtherDevices = 0b0110_1111,
		None = 222
	}
}
