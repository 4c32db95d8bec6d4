/*
 * Installs and upgrades the SQL Server database the service uses, working from the connection
 * string given to the constructor. TestConnection checks that the server can be reached, is at
 * least major version 10 and accepts SQL logins. InstallOrUpdate creates the database, login and
 * user from master, reads the stored revision from a Versions table and runs the embedded scripts
 * still due, cut into batches at GO lines. IsOldVersion compares that same revision with
 * CURRENT_VERSION. SaveConnectionString stores a connection string for the fixed login in
 * connection.db beside the executable.
 */
using HandPunchServiceManager.Model;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace HandPunchServiceManager.Data
{
    public class DatabaseInstaller
    {
        private const string DATABASE_NAME = @"HandPunchData";
        private const string LOGIN_NAME = @"HPDUser";
        private const string PASSWORD = @"<DATABASE_PASSWORD>";
        /// <summary>
        /// Target schema revision: a stored revision below it counts as old and triggers the
        /// numbered scripts, and one at or above it counts as current.
        /// </summary>
        private const int CURRENT_VERSION = 14;
        private readonly string _ConnectionString;
        public DatabaseInstaller(string connectionString)
        {
            _ConnectionString = connectionString;
        }

        /// <summary>
        /// Returns false when the server cannot be opened or queried, but throws
        /// ApplicationException when it answers with a major version below 10 or with Windows-only
        /// authentication, so callers must handle both outcomes.
        /// </summary>
        public bool TestConnection()
        {
            using (var connection = new SqlConnection(_ConnectionString))
            {
                float version = 0;
                bool isWindowsAuthentication;
                try
                {
                    connection.Open();
                    var info = GetSqlServerProperties(connection);
                    version = info.Item1; isWindowsAuthentication= info.Item2;
                    connection.Close();
                }
                catch
                {
                    return false;
                }
                if (version < 10)
                    throw new ApplicationException("HandPunch Service does not support your MS SQL version. Minimum MS SQL version is 2008 .");
                if (isWindowsAuthentication)
                    throw new ApplicationException("Your SQL Server is not set to Mixed Mode Authentication. Please change Authentication mode to Mixed Mode and then try again.");
                
                return true;
            }
        }
        private Tuple<float, bool> GetSqlServerProperties(SqlConnection connection)
        {
            // LEFT(...,4) of a ProductVersion such as 10.50.1600.1 gives 10.5 as a real, while
            // 9.00.1399 gives 9, which fails the version check. IsIntegratedSecurityOnly is 1 when
            // the server accepts only Windows logins.
            var command = new SqlCommand(@"SELECT CAST(LEFT(CAST(SERVERPROPERTY('ProductVersion') AS varchar), 4) AS real) Version,
                                  CAST(SERVERPROPERTY('IsIntegratedSecurityOnly') AS bit) IsWindowsAuthentication", connection);
            var reader = command.ExecuteReader();
            reader.Read();
            return Tuple.Create<float, bool>(reader.GetFloat(0), reader.GetBoolean(1));
        }
        /// <summary>
        /// Every exception, including a missing database or a refused login, maps to DatabaseError.
        /// Reading the revision creates and seeds the Versions table when it is absent, so a
        /// database without one is changed by this check and reports OldVersion.
        /// </summary>
        public DatabaseState IsOldVersion()
        {
            using (var connection = new SqlConnection(_ConnectionString))
            {
                try
                {
                    connection.Open();
                    connection.ChangeDatabase(DATABASE_NAME);

                    int revision = GetRevisionOfDatabaseVersion(connection);
                    return revision < CURRENT_VERSION ? DatabaseState.OldVersion : DatabaseState.CurrentVersion;
                }
                catch (Exception)
                {
                    return DatabaseState.DatabaseError;
                }
            }
        }
        /// <summary>
        /// The database has to be created from master before ChangeDatabase can switch to it. Any
        /// failure, including a failed script batch, reaches the caller.
        /// </summary>
        public void InstallOrUpdate()
        {
            using (var connection = new SqlConnection(_ConnectionString))
            {
                connection.Open();
                connection.ChangeDatabase("master");
                CreateDatabaseAndUser(connection);

                connection.ChangeDatabase(DATABASE_NAME);
                int revision = GetRevisionOfDatabaseVersion(connection);
                RunSqlScript(connection, revision);
                connection.Close();
            }
        }

        /// <summary>
        /// Only the server name is kept from the given connection string; the database, login and
        /// password are the fixed ones. If connection.db already holds exactly this text, nothing
        /// is written.
        /// </summary>
        public string SaveConnectionString()
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = new SqlConnectionStringBuilder(_ConnectionString).DataSource,
                InitialCatalog = DATABASE_NAME,
                UserID = LOGIN_NAME,
                Password = PASSWORD
            };
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "connection.db");

            if (File.Exists(path) && File.ReadAllText(path) == builder.ConnectionString)
                return builder.ConnectionString;

            // Without the administrator role, the write goes to ConnectionStringSaver.exe, which
            // receives the path and the string as arguments.
            if (IsInAdminRole())
            {
                File.WriteAllText(path, builder.ConnectionString);
            }
            else
            {
                RunConsole(path, builder.ConnectionString);
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Each of the three batches has its own existence check, so it can run again on an
        /// existing install. The last batch switches with USE to the new database and adds the
        /// login's user to db_owner.
        /// </summary>
        private void CreateDatabaseAndUser(SqlConnection connection)
        {
            var command = new SqlCommand(string.Format(@"
                            IF NOT EXISTS (SELECT * FROM sys.databases WHERE name = N'{0}')
                              CREATE DATABASE [{1}]
                          ", DATABASE_NAME, DATABASE_NAME), connection);
            command.ExecuteNonQuery();

            command.CommandText = string.Format(@"
                                 IF NOT EXISTS (SELECT * FROM syslogins WHERE name = N'{0}')
                                   CREATE LOGIN [{1}] WITH PASSWORD=N'{2}', CHECK_EXPIRATION=OFF
                                ", LOGIN_NAME, LOGIN_NAME, PASSWORD);
            command.ExecuteNonQuery();

            command.CommandText = string.Format(@"
                                 USE [{0}];
                                 IF USER_ID(N'{1}') IS NULL
                                 BEGIN
                                   CREATE USER {2} FOR LOGIN {3}
                                   EXEC sp_addrolemember N'db_owner', N'{4}'
                                 END
                                ", DATABASE_NAME, LOGIN_NAME, LOGIN_NAME, LOGIN_NAME, LOGIN_NAME);
            command.ExecuteNonQuery();
        }
        /// <summary>
        /// Ensures that a Versions table with a 'DB' row exists, seeding that row with revision 0,
        /// and returns its Revision. A freshly created database therefore reads as 0.
        /// </summary>
        private int GetRevisionOfDatabaseVersion(SqlConnection connection)
        {
            var command = new SqlCommand(@"
                           IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[Versions]') AND type in (N'U'))
                             CREATE TABLE [dbo].[Versions](
	                             [AppCode] [nvarchar](8) NOT NULL,
	                             [Major] [int] NOT NULL,
	                             [Minor] [int] NOT NULL,
	                             [Build] [int] NOT NULL,
	                             [Revision] [int] NOT NULL,
	                             [ModifiedOn] [datetime] NOT NULL DEFAULT GETDATE(),
                              CONSTRAINT [PK_Versions] PRIMARY KEY CLUSTERED ([AppCode] ASC)
                             )", connection);
            command.ExecuteNonQuery();

            command.CommandText = @"
                   IF NOT EXISTS (SELECT * FROM Versions WHERE AppCode = 'DB')
                     INSERT INTO Versions (AppCode, Major, Minor, Build, Revision, ModifiedOn)
                     VALUES ('DB', 0, 0, 0, 0, GETDATE())
                   ";
            command.ExecuteNonQuery();

            command.CommandText = "SELECT Revision FROM dbo.Versions WHERE AppCode = 'DB'";

            return Convert.ToInt32(command.ExecuteScalar());
        }

        /// <summary>
        /// Revision 0 marks a new database, so only 0000.sql runs. Otherwise each script from the
        /// stored revision up to CURRENT_VERSION - 1 runs in order; for example, revision 12 runs
        /// 0012.sql and then 0013.sql.
        /// </summary>
        private void RunSqlScript(SqlConnection connection, int revision)
        {
            if (revision >= CURRENT_VERSION)
                return;

            if (revision == 0)
            {
                RunSqlScript(connection, "HandPunchServiceManager.SqlScripts.0000.sql");
                return;
            }

            for (int i = revision; i < CURRENT_VERSION; ++i )
            {
                var name = string.Format("HandPunchServiceManager.SqlScripts.{0}.sql", i.ToString("0000"));
                RunSqlScript(connection, name);
            }
        }
        /// <summary>
        /// GO separates batches for SQL tools and is not accepted by the server. The script is
        /// therefore cut at every line that holds only GO (any case, with surrounding spaces
        /// ignored), and each non-empty batch is sent on its own.
        /// </summary>
        private void RunSqlScript(SqlConnection connection, string scriptName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            StringBuilder command = new StringBuilder();

            using (var stream = assembly.GetManifestResourceStream(scriptName))
            using (var reader = new StreamReader(stream))
            {
                string line;
                long lineNumber = 0;
                while ((line = reader.ReadLine()) != null)
                {
                    lineNumber++;
                    if (line.Trim().ToUpper() == "GO")
                    {
                        if (command.Length > 0)
                        {
                            ExecuteSqlCommandAndLogError(connection, command.ToString(), lineNumber, scriptName);
                            command.Clear();
                        }
                        continue;
                    }
                    command.AppendLine(line);
                }
                // Text after the last GO, or a script with no GO at all, runs here and is reported
                // with the script's last line number.
                if (command.Length > 0)
                    ExecuteSqlCommandAndLogError(connection, command.ToString(), lineNumber, scriptName);
            }
        }
        /// <summary>
        /// Only the message of the original exception is kept. The new exception adds the script
        /// name, the line that ended the batch and the full batch text.
        /// </summary>
        private void ExecuteSqlCommandAndLogError(SqlConnection connection, string commandText, long lineNumber, string scriptName)
        {
            try
            {
                var command = new SqlCommand(commandText, connection);
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(string.Format("Failed in SQL script \"{0}\" line {1}. Command:\n{2}\nException:\n{3}", scriptName, lineNumber, commandText, e.Message));
            }
        }

        private bool IsInAdminRole()
        {
            var identity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        private void RunConsole(string path, string connectionString)
        {
            string consoleAppPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConnectionStringSaver.exe");
            using var process = new Process();
            process.StartInfo.FileName = consoleAppPath;
            // Each value is quoted so that spaces in the path and in the connection string still
            // arrive as exactly two arguments.
            process.StartInfo.Arguments = string.Format("{0} {1}", QuoteArgument(path), QuoteArgument(connectionString));
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            process.WaitForExit();
            for (int i = 0; i < 10; i++)
            {
                if (process.HasExited)
                    break;
                Thread.Sleep(100);
            }

            if (process.ExitCode != 0)
                throw new InvalidOperationException("The connection string is not saved.");
        }

        /// <summary>
        /// Each run of backslashes before a quote is doubled and the quote is escaped, and trailing
        /// backslashes are doubled so the closing quote stays a delimiter. For example, a\"b
        /// becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\"; null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
