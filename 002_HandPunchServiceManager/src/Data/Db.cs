/*
 * Thin ADO.NET helper over one connection string. Every call opens its own SqlConnection, runs one
 * command and disposes both before returning, so no connection or transaction spans two calls.
 * Most methods run stored procedures, and the FromText variants run SQL text as given. Parameters
 * come as a flat array of alternating names and values that SetParameters turns into command
 * parameters, and rows become objects through delegates that receive the open reader. The same
 * connection string is handed on to ProtectionAssistant and DatabaseInstaller.
 */
using HandPunchServiceManager.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Security.Cryptography;
using HandPunchServiceManager.Protector;


namespace HandPunchServiceManager.Data
{
    public class Db
    {
        private readonly string _ConnectionString;
        public Db(string connectionString)
        {
            _ConnectionString = connectionString;
        }
        /// <summary>
        /// Only the first row of the first result set is mapped. With no rows, default(T) is
        /// returned, for example null for a class or 0 for int.
        /// </summary>
        public T Read<T>(string sql, Func<IDataReader, T> make, object[] parms = null)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);
                connection.Open();
                var inner = default(T);
                var reader = command.ExecuteReader();
                if (reader.Read())
                    inner = make(reader);
                return inner;
            }
        }
        /// <summary>
        /// Rows of every result set are appended to one list with the same make, so a procedure
        /// with two SELECTs gives their rows one after the other. No rows gives an empty list,
        /// never null.
        /// </summary>
        public List<T> ReadList<T>(string sql, Func<IDataReader, T> make, object[] parms = null)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);
                connection.Open();
                var list = new List<T>();
                var reader = command.ExecuteReader();
                do
                    while (reader.Read())
                        list.Add(make(reader));
                while (reader.NextResult());
                return list;
            }
        }

        /// <summary>
        /// The first result set is mapped with make1 and the second with make2, and any further
        /// sets are ignored. If the procedure returns only one set, NextResult returns false and
        /// the second list stays empty.
        /// </summary>
        public Tuple<List<T1>, List<T2>> ReadDoubleList<T1, T2>(string sql, Func<IDataReader, T1> make1, Func<IDataReader, T2> make2, object[] parms = null)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);
                connection.Open();

                List<T1> list1 = new List<T1>();
                var reader = command.ExecuteReader();
                while (reader.Read())
                    list1.Add(make1(reader));

                reader.NextResult();

                List<T2> list2 = new List<T2>();
                while (reader.Read())
                    list2.Add(make2(reader));

                return Tuple.Create(list1, list2);
            }
        }
        /// <summary>
        /// Same as ReadList, except that sql is command text and the pairs bind to parameters named
        /// in it.
        /// </summary>
        public List<T> ReadListFromText<T>(string sql, Func<IDataReader, T> make, object[] parms = null)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                SetParameters(command, parms);
                connection.Open();
                var list = new List<T>();
                var reader = command.ExecuteReader();
                do
                    while (reader.Read())
                        list.Add(make(reader));
                while (reader.NextResult());
                return list;
            }
        }
        /// <summary>
        /// Text counterpart of Read: first row only, or default(T) when there are no rows.
        /// </summary>
        public T ReadFromText<T>(string sql, Func<IDataReader, T> make, object[] parms = null)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                SetParameters(command, parms);
                connection.Open();
                var inner = default(T);
                var reader = command.ExecuteReader();
                if (reader.Read())
                    inner = make(reader);
                return inner;
            }
        }
        /// <summary>
        /// No parameters can be bound, so every value must already be part of the text.
        /// </summary>
        public void ExecuteQueryFromText(string sql)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// parms may be null or empty for a procedure without arguments.
        /// </summary>
        public void ExecuteQuery(string sql, object[] parms)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// addToList receives the list itself, so for each row it may add one item, several or
        /// none.
        /// </summary>
        public async Task<List<T>> ReadListAsync<T>(string sql, Action<IDataReader, List<T>> addToList, object[] parms = null)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);
                connection.Open();
                var list = new List<T>();
                var reader = await command.ExecuteReaderAsync();
                do
                    while (await reader.ReadAsync())
                        addToList(reader, list);
                while (await reader.NextResultAsync());
                return list;
            }
        }

        /// <summary>
        /// Returns the first column of the first row, null when no row comes back, or DBNull when
        /// that column is NULL.
        /// </summary>
        public async Task<object> GetScalarAsync(string sql, object[] parms = null)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);
                await connection.OpenAsync();

                return await command.ExecuteScalarAsync();
            }
        }

        public Tuple<string, int> Insert(string sql, object[] parms, ref Tuple<string, int> outputParam)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);
                SetOutputParameter(command, outputParam);
                
                connection.Open();
                // The scalar result is discarded; the output parameter holds its value only after
                // execution.
                command.ExecuteScalar();
                if (outputParam != null)
                    outputParam = Tuple.Create(outputParam.Item1, command.Parameters[outputParam.Item1].Value.AsInt());

                return outputParam;
            }
        }
        public void Insert(string sql, object[] parms)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = sql;
                SetParameters(command, parms);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public void InsertFromText(string sql, object[] parms)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandType = CommandType.Text;
                command.CommandText = sql;
                SetParameters(command, parms); 
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public void Update(string sql, params object[] parms)
        {
            using (var connection = new SqlConnection(_ConnectionString))
            using (var command = new SqlCommand())
            {
                command.Connection = connection;
                command.CommandText = sql;
                command.CommandType = CommandType.StoredProcedure;
                SetParameters(command, parms);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Runs the procedure exactly as Update does.
        /// </summary>
        public void Delete(string sql, params object[] parms)
        {
            Update(sql, parms);
        }
        public ProtectionAssistant GetProtectionAssistant(Crypto crypto)
        {
            return new ProtectionAssistant(this._ConnectionString, crypto);
        }
        public DatabaseInstaller GetDatabaseInstaller()
        {
            return new DatabaseInstaller(_ConnectionString);
        }

        private void SetParameters(SqlCommand command, object[] parms)
        {
            if (parms == null || parms.Length == 0)
                return;
            for (int i = 0; i < parms.Length; i = i + 2)
            {
                string name = parms[i].ToString();
                // This changes the caller's array in place: an empty string stored there becomes
                // null.
                if ((parms[i + 1] is string) && (string)parms[i + 1] == "")
                    parms[i + 1] = null;
                object value = parms[i + 1] ?? DBNull.Value;
                var param = command.CreateParameter();
                param.ParameterName = name;
                param.Value = value;
                command.Parameters.Add(param);
            }
        }
        /// <summary>
        /// No database type is set, so the parameter's type is inferred from Item2, and an int
        /// gives an Int parameter.
        /// </summary>
        private void SetOutputParameter(SqlCommand command, Tuple<string, int> outputParam)
        {
            if (outputParam == null)
                return;
            var param = command.CreateParameter();
            param.Direction = ParameterDirection.Output;
            param.ParameterName = outputParam.Item1;
            param.Value = outputParam.Item2;
            command.Parameters.Add(param);
        }
    }
}
