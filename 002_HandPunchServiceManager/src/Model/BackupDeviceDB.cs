using System;

namespace HandPunchServiceManager.Model
{
    /// <summary>
    /// One row of the backup store: which main device a user's data was downloaded from and when.
    /// </summary>
    public class BackupDeviceDB
    {
        /// <summary>
        ///     Дата и время загрузки данных с главного устройства
        /// </summary>
        public DateTime DownloadDate { get; set; }

        /// <summary>
        ///     ID главного устройства - откуда произошла загрузка в резервное хранилище
        /// </summary>
        public int DeviceID { get; set; }

        /// <summary>
        ///     Имя главного устройства - откуда произошла загрузка в резервное хранилище
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        ///     User ID
        /// </summary>
        public long UserID { get; set; }
    }
}
