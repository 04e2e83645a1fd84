// Stand-in for SQL Server's System.Data.SqlClient, written for this project because no SQL Server
// can be had here. It runs over SQLite (Microsoft.Data.Sqlite) with SQLite connection strings
// ("Data Source=payroll.db"), turns the T-SQL that the repository sends into SQLite, takes part in
// an ambient TransactionScope as SQL Server does and types `time` and number columns as SQL
// Server's client does. Only the members that the project calls do real work.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Transactions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : DbConnection
    {
        private string _connectionString;
        private SqliteConnection _ownConnection;
        private ScopeEnlistment _enlistment;

        public SqlConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        public override string ConnectionString { get => _connectionString; set => _connectionString = value; }
        /// <summary>
        /// This stub gives an empty database name, whereas SqlClient's SqlConnection gives the name
        /// of the current database.
        /// </summary>
        public override string Database => string.Empty;
        public override string DataSource => new SqliteConnectionStringBuilder(_connectionString).DataSource;
        /// <summary>
        /// This stub always gives the fixed text "SQLite", whereas SqlClient gives the version
        /// string reported by the server.
        /// </summary>
        public override string ServerVersion => "SQLite";
        public override ConnectionState State => Active == null ? ConnectionState.Closed : ConnectionState.Open;

        internal SqliteConnection Active => _enlistment?.Connection ?? _ownConnection;
        internal SqliteTransaction ActiveTransaction => _enlistment?.Transaction;

        /// <summary>
        /// Inside a TransactionScope the connection joins the scope's one SQLite connection and
        /// transaction for this database; outside it opens its own, committing each statement.
        /// </summary>
        public override void Open()
        {
            if (Active != null)
                return;
            var ambient = Transaction.Current;
            if (ambient != null)
            {
                _enlistment = ScopeEnlistment.For(ambient, _connectionString);
                return;
            }
            _ownConnection = new SqliteConnection(_connectionString);
            _ownConnection.Open();
        }

        public override void Close()
        {
            _ownConnection?.Dispose();
            _ownConnection = null;
            _enlistment = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        /// <summary>
        /// ChangeDatabase and BeginTransaction both throw here, whereas SqlClient's connection
        /// switches database or begins a SqlTransaction; in this stub a transaction comes only from
        /// TransactionScope.
        /// </summary>
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException("Use TransactionScope.");
        protected override DbCommand CreateDbCommand() => new SqlCommand(this);

        /// <summary>The scope's shared SQLite connection and transaction for one database.</summary>
        private sealed class ScopeEnlistment : IEnlistmentNotification
        {
            private static readonly Dictionary<(string, string), ScopeEnlistment> Shared = new();
            private (string, string) _key;
            public SqliteConnection Connection;
            public SqliteTransaction Transaction;

            public static ScopeEnlistment For(Transactions.Transaction ambient, string connectionString)
            {
                var key = (ambient.TransactionInformation.LocalIdentifier, connectionString);
                lock (Shared)
                {
                    if (!Shared.TryGetValue(key, out var enlistment))
                    {
                        var connection = new SqliteConnection(connectionString);
                        connection.Open();
                        enlistment = new ScopeEnlistment { _key = key, Connection = connection, Transaction = connection.BeginTransaction() };
                        ambient.EnlistVolatile(enlistment, EnlistmentOptions.None);
                        Shared.Add(key, enlistment);
                    }
                    return enlistment;
                }
            }

            public void Prepare(PreparingEnlistment preparingEnlistment)
            {
                try
                {
                    Transaction.Commit();
                    preparingEnlistment.Prepared();
                }
                catch (Exception ex)
                {
                    End();
                    preparingEnlistment.ForceRollback(ex);
                }
            }

            public void Commit(Enlistment enlistment)
            {
                End();
                enlistment.Done();
            }

            public void Rollback(Enlistment enlistment)
            {
                End();
                enlistment.Done();
            }

            public void InDoubt(Enlistment enlistment)
            {
                End();
                enlistment.Done();
            }

            // Disposing an uncommitted SqliteTransaction rolls it back.
            private void End()
            {
                lock (Shared)
                    Shared.Remove(_key);
                Transaction.Dispose();
                Connection.Dispose();
            }
        }
    }

    public sealed class SqlException : DbException
    {
        internal SqlException(SqliteException inner)
            : base(inner.Message, inner)
        {
            // SQLITE_CONSTRAINT answers as SQL Server's constraint conflict, 547.
            Number = inner.SqliteErrorCode == 19 ? 547 : inner.SqliteErrorCode;
        }

        public int Number { get; }
    }

    /// <summary>
    /// This class is internal and has only a constructor that takes the connection, whereas
    /// SqlClient's SqlCommand is public and has several constructors.
    /// </summary>
    internal sealed class SqlCommand : DbCommand
    {
        private static readonly (Regex Pattern, string Replacement)[] Rewrites =
        {
            (new Regex(@"\bisnull\s*\(", RegexOptions.IgnoreCase), "ifnull("),
            (new Regex(@"\bgetdate\s*\(\s*\)", RegexOptions.IgnoreCase), "datetime('now','localtime')"),
            (new Regex(@"(\[dbo\]|\bdbo)\.", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\bselect\s+top\s+(\d+)\s+([^()]*)\)", RegexOptions.IgnoreCase), "select $2 LIMIT $1)"),
            (new Regex(@"\bdelete\s+(?!from\b)", RegexOptions.IgnoreCase), "delete from "),
        };

        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlConnection _connection;

        public SqlCommand(SqlConnection connection)
        {
            _connection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get => _connection; set => _connection = (SqlConnection)value; }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
        /// <summary>
        /// The transaction set here is stored but ignored, because Run takes it from the
        /// connection's scope enlistment. SqlClient's command uses the Transaction set on it and
        /// throws if that does not match the connection's pending local transaction.
        /// </summary>
        protected override DbTransaction DbTransaction { get; set; }

        public static string ToSqlite(string sql)
        {
            foreach (var (pattern, replacement) in Rewrites)
                sql = pattern.Replace(sql, replacement);
            return sql;
        }

        public override void Cancel() => _inner.Cancel();
        /// <summary>
        /// This does nothing here, whereas SqlClient's Prepare creates a prepared version of the
        /// command on the server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();
        public override int ExecuteNonQuery() => Run(() => _inner.ExecuteNonQuery());
        public override object ExecuteScalar() => Run(() => _inner.ExecuteScalar());

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var reader = Run(() => _inner.ExecuteReader(behavior & ~CommandBehavior.CloseConnection));
            // The returned reader loads every row of the result before it is handed back, whereas
            // SqlDataReader streams rows as Read is called.
            return new TimeSpanReader(reader, (behavior & CommandBehavior.CloseConnection) != 0 ? _connection : null);
        }

        private T Run<T>(Func<T> execute)
        {
            _inner.Connection = _connection.Active;
            _inner.Transaction = _connection.ActiveTransaction;
            _inner.CommandText = ToSqlite(CommandText);
            try
            {
                return execute();
            }
            catch (SqliteException ex)
            {
                throw new SqlException(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Types each column for all its rows, as SQL Server's client does: `time` columns give
    /// TimeSpan, and a number column with a REAL on any row (a float column, or an expression over
    /// one) gives double on every row. SQLite types values, not columns, so each result is read whole.
    /// </summary>
    internal sealed class TimeSpanReader : DbDataReader
    {
        private readonly SqliteDataReader _inner;
        private readonly SqlConnection _closeWith;
        private readonly List<object[]> _rows = new List<object[]>();
        private Type[] _types;
        private string[] _typeNames;
        private int _row;

        public TimeSpanReader(SqliteDataReader inner, SqlConnection closeWith)
        {
            _inner = inner;
            _closeWith = closeWith;
            Load();
        }

        private void Load()
        {
            _rows.Clear();
            _row = -1;
            _types = new Type[_inner.FieldCount];
            _typeNames = new string[_inner.FieldCount];
            for (var i = 0; i < _types.Length; i++)
            {
                _typeNames[i] = _inner.GetDataTypeName(i);
                _types[i] = string.Equals(_typeNames[i], "time", StringComparison.OrdinalIgnoreCase) ? typeof(TimeSpan) : _inner.GetFieldType(i);
            }
            while (_inner.Read())
            {
                var values = new object[_types.Length];
                _inner.GetValues(values);
                _rows.Add(values);
                for (var i = 0; i < values.Length; i++)
                {
                    if (values[i] is double && _types[i] != typeof(TimeSpan))
                        _types[i] = typeof(double);
                }
            }
        }

        public override Type GetFieldType(int ordinal) => _types[ordinal];

        public override object GetValue(int ordinal)
        {
            var value = _rows[_row][ordinal];
            var type = _types[ordinal];
            if (value is string text && type == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (value is long number && type == typeof(double))
                return (double)number;
            return value;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => _inner.Depth;
        public override int FieldCount => _types.Length;
        public override bool HasRows => _rows.Count > 0;
        public override bool IsClosed => _inner.IsClosed;
        public override int RecordsAffected => _inner.RecordsAffected;
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture);
        /// <summary>
        /// GetBytes and GetChars throw here, whereas SqlDataReader copies the bytes or characters
        /// into the given buffer.
        /// </summary>
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => throw new NotSupportedException();
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => throw new NotSupportedException();
        public override string GetDataTypeName(int ordinal) => _typeNames[ordinal];
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override string GetName(int ordinal) => _inner.GetName(ordinal);
        public override int GetOrdinal(string name) => _inner.GetOrdinal(name);
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override bool IsDBNull(int ordinal) => GetValue(ordinal) is DBNull;
        public override bool Read() => ++_row < _rows.Count;

        public override bool NextResult()
        {
            if (!_inner.NextResult())
                return false;
            Load();
            return true;
        }

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override void Close()
        {
            _inner.Close();
            _closeWith?.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }
}
