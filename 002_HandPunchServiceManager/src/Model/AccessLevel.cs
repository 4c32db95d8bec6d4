/*
 * Access levels where Mismatch is -1 and the values 1 to 3 have no name, unlike Privilege.
 */
namespace HandPunchServiceManager.Model
{
	public enum AccessLevel
	{
		Mismatch = -1,
		User = 0,
		Enroller = 4,
		Administrator = 5
	}
}
