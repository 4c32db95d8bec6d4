namespace HandPunchServiceManager.Model
{
	public enum HandTemplateState
	{
		/// <summary>
		/// An unset value is zero, which reads as HandNotExist, not Initialize.
		/// </summary>
		Initialize = 12345,
		HandNotExist = 0,
		HandExists = 1,
		HandsExistNotAllDevices = -1,
		DeviceHasNoUser = 20 //So that this state does not coincide with other states that are equal to  -1,0,1
	}
}
