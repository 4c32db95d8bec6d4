using System;
using HandPunchServiceManager.Data;

namespace HandPunchServiceManager.Protector
{
    /// <summary>
    /// Records in the database that the user asked, in trial mode, for a download: the HandPunch
    /// service reads the request on its next cycle.
    /// </summary>
    public class ProtectionAssistant
    {
        private readonly string _ConnectionString;
        private readonly Crypto _Crypto;

        public ProtectionAssistant(string connectionString, Crypto crypto)
        {
            _ConnectionString = connectionString;
            _Crypto = crypto;
        }

        /// <summary>
        /// Stores the encrypted time of the request through PR_SetRequest.
        /// </summary>
        public void SetRequest()
        {
            new Db(_ConnectionString).Update("PR_SetRequest", "@Request", _Crypto.EncryptString(DateTime.Now.ToString("o")));
        }
    }
}
