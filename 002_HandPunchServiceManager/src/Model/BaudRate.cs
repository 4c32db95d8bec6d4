/*
 * Each member's value is its own rate, so (int)BaudRate.BR9600 yields 9600 with no lookup table.
 */
namespace HandPunchServiceManager.Model
{
	public enum BaudRate
	{
		BR300 = 300,
		BR600 = 600,
		BR1200 = 1200,
		BR2400 = 2400,
		BR4800 = 4800,
		BR9600 = 9600,
		BR19200 = 19200,
		BR28800 = 28800,
		BR38400 = 38400,
		BR56000 = 56000,
		BR57600 = 57600,
		BR115200 = 115200
	}
}
