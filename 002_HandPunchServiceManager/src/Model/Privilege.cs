/*
 * Privilege levels 0 to 5; Enrollment (4) and Administrator (5) share their numbers with
 * AccessLevel.
 */
namespace HandPunchServiceManager.Model
{
	public enum Privilege
	{
		User = 0,
		Service = 1,
		Setup = 2,
		Management = 3,
		Enrollment = 4,
		Administrator = 5
	}
}
