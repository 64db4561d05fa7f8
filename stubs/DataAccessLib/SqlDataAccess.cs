// Stand-in for the outside data-access library's SQL Server implementation: ISqlDataAccess on one
// SQLite database (Microsoft.Data.Sqlite with Dapper). The connection string is the setting
// ConnectionStrings:peldeTec; a new database is made from schema.sql beside the program.
using System.Data;
using System.Text.RegularExpressions;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

namespace DataAccessLib
{
    public class SqlDataAccess : ISqlDataAccess, IDisposable
    {
        private static readonly SemaphoreSlim _idLock = new SemaphoreSlim(1, 1);
        private static readonly Dictionary<string, int> _reservedIds = new Dictionary<string, int>();
        private static readonly object _schemaLock = new object();

        private readonly string _connectionString;
        private SqliteConnection _connection;
        private SqliteTransaction _transaction;

        public SqlDataAccess(IConfiguration config)
        {
            _connectionString = config.GetConnectionString("peldeTec");
        }

        public string MainDB { get; set; }
        public string YearDB { get; set; }
        public string DBServer => new SqliteConnectionStringBuilder(_connectionString).DataSource;

        public IEnumerable<dynamic> Query(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB)
        {
            return Run(conn => conn.Query(Prepare(sql), parameters, _transaction).ToList());
        }

        /// <summary>
        /// The first row: a scalar, a mapped class, or for object a row that casts to
        /// IDictionary&lt;string, object&gt;. A statement that returns no rows gives the rows affected.
        /// </summary>
        public T ExecScaler<T>(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB)
        {
            return Run(conn =>
            {
                using var reader = conn.ExecuteReader(Prepare(sql), parameters, _transaction);
                if (reader.FieldCount == 0) return Scalar<T>(reader.RecordsAffected);
                if (!reader.Read()) return default;
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type == typeof(object)) return (T)reader.GetRowParser<object>()(reader);
                if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)) return Scalar<T>(reader.GetValue(0));
                return reader.GetRowParser<T>()(reader);
            });
        }

        public Task<T> ExecScalerAsync<T>(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB)
        {
            return Task.FromResult(ExecScaler<T>(sql, parameters, cmdType, yearDB, companyDB));
        }

        public Task<List<T>> LoadDataAsync<T>(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB)
        {
            return Task.FromResult(Run(conn => conn.Query<T>(Prepare(sql), parameters, _transaction).ToList()));
        }

        /// <summary>
        /// Two result sets, read as a list of T1 and a list of T2.
        /// </summary>
        public Task<List<dynamic>> LoadDataMultiAsync<T1, T2>(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB)
        {
            return Task.FromResult(Run(conn =>
            {
                using var results = conn.QueryMultiple(Prepare(sql), parameters, _transaction);
                return new List<dynamic> { results.Read<T1>().ToList(), results.Read<T2>().ToList() };
            }));
        }

        public Task<int> UpdateDataAsync(string sql, object parameters, CommandType cmdType, string yearDB, string companyDB)
        {
            if (string.IsNullOrWhiteSpace(sql)) return Task.FromResult(0);
            return Task.FromResult(Run(conn => conn.Execute(Prepare(sql), parameters, _transaction)));
        }

        /// <summary>
        /// Reserves TotRequired consecutive ids past both the table's largest and every id given
        /// before, and returns the first.
        /// </summary>
        public async Task<int> GetNewIDAsync(string TableName, string FieldName, int TotRequired, string yearDB, string companyDB)
        {
            await _idLock.WaitAsync();
            try
            {
                string key = Prepare(TableName) + "." + FieldName;
                int next = Math.Max(await GetMaxNoAsync(TableName, FieldName, "", yearDB, companyDB), _reservedIds.GetValueOrDefault(key)) + 1;
                _reservedIds[key] = next + Math.Max(TotRequired, 1) - 1;
                return next;
            }
            finally
            {
                _idLock.Release();
            }
        }

        public Task<int> GetMaxNoAsync(string TableName, string FieldName, string Where, string yearDB, string companyDB)
        {
            string sql = $"SELECT IFNULL(MAX({FieldName}), 0) FROM {TableName}" + (string.IsNullOrWhiteSpace(Where) ? "" : " WHERE " + Where);
            return Task.FromResult(ExecScaler<int>(sql, null, CommandType.Text, yearDB, companyDB));
        }

        public Task<DateTime> GetServerDateTime()
        {
            return Task.FromResult(DateTime.Parse(ExecScaler<string>("SELECT datetime('now', 'localtime')", null, CommandType.Text, null, null)));
        }

        public void BeginTransaction()
        {
            _connection ??= Open();
            _transaction = _connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            _transaction?.Commit();
            EndTransaction();
        }

        public void RollbackTransaction()
        {
            _transaction?.Rollback();
            EndTransaction();
        }

        public void Dispose()
        {
            EndTransaction();
            _connection?.Dispose();
        }

        private void EndTransaction()
        {
            _transaction?.Dispose();
            _transaction = null;
        }

        /// <summary>
        /// Between BeginTransaction and its end every call runs on the transaction's connection;
        /// otherwise each call has a connection of its own.
        /// </summary>
        private T Run<T>(Func<SqliteConnection, T> work)
        {
            if (_transaction != null) return work(_connection);
            using var conn = Open();
            return work(conn);
        }

        private SqliteConnection Open()
        {
            var conn = new SqliteConnection(_connectionString);
            conn.Open();
            lock (_schemaLock)
            {
                if (conn.ExecuteScalar<long>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'") == 0)
                {
                    conn.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
                }
            }
            return conn;
        }

        /// <summary>
        /// One database serves every year and company, so @YEAR. goes; the T-SQL forms that the
        /// program's SQL uses are put in SQLite's words.
        /// </summary>
        private static string Prepare(string sql)
        {
            sql = sql.Replace("@YEAR.", "");
            sql = Regex.Replace(sql, @"\bISNULL\(", "IFNULL(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"OBJECT_ID\('\[?(\w+)\]?'\)", "(SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = '$1')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"IDENT_CURRENT\('\[?(\w+)\]?'\)", "(SELECT seq FROM sqlite_sequence WHERE name = '$1')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\)\s*\+\s*(?=RTRIM\()", ") || ", RegexOptions.IgnoreCase);
            Match top = Regex.Match(sql, @"\bSELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                sql = sql.Remove(top.Index, top.Length).Insert(top.Index, "SELECT ").TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value + ";";
            }
            return sql;
        }

        private static T Scalar<T>(object value)
        {
            if (value is null or DBNull) return default;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(object)) return (T)value;
            if (type == typeof(DateTime) && value is string text) return (T)(object)DateTime.Parse(text);
            return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
