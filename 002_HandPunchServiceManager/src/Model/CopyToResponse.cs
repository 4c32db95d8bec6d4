namespace HandPunchServiceManager.Model
{
    /// <summary>
    /// Result of a copy-to operation, carrying the user row to remove from the manage-users list
    /// and the outcome to show.
    /// </summary>
    public class CopyToResponse
    {
        /// <summary>
        ///     Данные пользователя для удаления с вкладки MANAGE USERS
        /// </summary>
        public DeviceUserCurrent DeviceUser { get; set; }

        /// <summary>
        ///     Результат копирования
        /// </summary>
        public ActionResultModalWindow CompleteResultCopy { get; set; }
    }
}
