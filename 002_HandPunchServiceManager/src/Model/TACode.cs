/*
 * Codes start at 1, so default(TACode), which is 0, matches no named member.
 */
namespace HandPunchServiceManager.Model
{
	public enum TACode
	{
		IN = 1,
		OUT = 2,
		BreakIN = 3,
		BreakOUT = 4
	}
}
