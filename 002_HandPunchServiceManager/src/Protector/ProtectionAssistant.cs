using System;
using System.Data;
using System.Data.SqlClient;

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
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = "PR_SetRequest";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@Request", _Crypto.EncryptString(DateTime.Now.ToString("o")));
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
