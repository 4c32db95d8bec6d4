namespace HandPunchServiceManager.Model
{
	/// <summary>
	/// Members are unnumbered, so each value is its position from zero. Inserting a member shifts
	/// every later value.
	/// </summary>
	public enum ActionMenu
	{
		/// <summary>
		/// Start Action
		/// </summary>
		Start,

		/// <summary>
		/// Select Device
		/// </summary>
		Select,

		/// <summary>
		/// Download Users from the Device
		/// </summary>
		Download,

		/// <summary>
		/// Synchronize Hand of User between Selected and Another Devices
		/// </summary>
		SynchronizeHand,

		/// <summary>
		/// Synchronize Users between Selected and Another Device(s)
		/// </summary>
		SynchronizeUser,

		/// <summary>
		/// Copy selected User to another Location
		/// </summary>
		CopyTo,

		/// <summary>
		/// Edit Selected User Key
		/// </summary>
		Edit,

		/// <summary>
		/// Delete User from Device
		/// </summary>
		Delete,

		/// <summary>
		/// Reset Action Menu
		/// </summary>
		ResetAction,

        /// <summary>
        /// Restore selected User from Backup
        /// </summary>
        RestoreFromBackup
    }
}
