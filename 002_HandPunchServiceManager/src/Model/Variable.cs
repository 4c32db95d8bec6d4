/*
 * Defines a name, value and description record, together with the string constants used as its
 * keys and values. VariablesConst lists setting keys, the Enable/Disable and True/False value
 * texts, and two-letter weekday codes. SelectDays turns seven weekday flags into the matching
 * codes.
 */
using System.Collections.Generic;

namespace HandPunchServiceManager.Model
{
    public class Variable
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }

    public class VariablesConst
    {
        /// <summary>
        /// The first two keys contain spaces, unlike the identifier-style keys that follow.
        /// </summary>
        public const string LocalServer = "Local Server";
        public const string DatabaseServer = "Database Server";
        public const string SynchronizationDayOfWeek = "SynchronizationDayOfWeek";
        public const string SynchronizeTimeAt = "SynchronizeTimeAt";
        public const string SynchronizeTimeWith = "SynchronizeTimeWith";
        public const string DownloadUsersDayOfWeek = "DownloadUsersDayOfWeek";
        public const string DownloadUsersTimeAt = "DownloadUsersTimeAt";
        public const string TotalBackups = "TotalBackups";
        public const string ApplicationId = "ApplicationId";
        public const string DownloadLogsInterval = "DownloadLogsInterval";
        public const string SyncUsers = "SyncUsers";
        public const string DownloadLogs = "DownloadLogs";

        public const string Enable = "Enable";
        public const string Disable = "Disable";
        public const string Backup = "Backup";
        public const string Download = "Download";

        public const string True = "True";
        public const string False = "False";
        /// <summary>
        /// Two-letter weekday codes, Monday first; SelectDays emits them in this order.
        /// </summary>
        public const string MO = "MO";
        public const string TU = "TU";
        public const string WE = "WE";
        public const string TH = "TH";
        public const string FR = "FR";
        public const string SA = "SA";
        public const string SU = "SU";
        public const string LastLoad = "LastLoad";
        public const string SyncUsersBy = "SyncUsersBy";
        public const string RealTimeUpdate = "RealTimeUpdate";

        /// <summary>
        /// Codes are added in Monday-to-Sunday order, whatever the caller's intent. For example,
        /// (true, false, true, false, false, false, true) gives MO, WE, SU, and all false gives an
        /// empty list, never null.
        /// </summary>
        public static List<string> SelectDays(bool isMo, bool isTu, bool isWe, bool isTh, bool isFr, bool isSa, bool isSu)
        {
            var result = new List<string>();
            if (isMo)
                result.Add(MO);
            if (isTu)
                result.Add(TU);
            if (isWe)
                result.Add(WE);
            if (isTh)
                result.Add(TH);
            if (isFr)
                result.Add(FR);
            if (isSa)
                result.Add(SA);
            if (isSu)
                result.Add(SU);

            return result;
        }
    }
}
