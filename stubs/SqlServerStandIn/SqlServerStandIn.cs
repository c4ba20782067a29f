// STAND-IN: Microsoft SQL Server cannot be had here. This is a small ADO.NET provider (invariant
// name "Alnovo.Stubs.SqlServer") that keeps the data in a SQLite file through Mono's own
// Mono.Data.Sqlite and rewrites the T-SQL forms that Alnovo's own SQL sends into SQLite's:
// SELECT TOP n, getdate(), (MAX) column sizes, ALTER TABLE ... ADD CONSTRAINT ... PRIMARY KEY,
// braced GUID literals ('{...}'), and positional "?" markers bound in parameter order. Text
// columns of CREATE TABLE compare ignoring case, as under SQL Server's default collation.
// Connection string: "Data Source=<file>".
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Alnovo.Stubs.SqlServer
{
    /// <summary>
    /// This provider factory makes connections and data adapters only; asking it for a command or a
    /// parameter directly falls to the DbProviderFactory base, which throws NotSupportedException,
    /// unlike SqlClient's factory, which makes both.
    /// </summary>
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
    }

    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }

    public sealed class StandInConnection : DbConnection
    {
        private string _connection_string = string.Empty;
        internal readonly SqliteConnection Inner = new SqliteConnection();

        /// <summary>
        /// Keys other than Data Source (a Provider, a leading ";") are left out of SQLite's string.
        /// </summary>
        public override string ConnectionString
        {
            get { return _connection_string; }
            set
            {
                _connection_string = value ?? string.Empty;
                var builder = new DbConnectionStringBuilder { ConnectionString = _connection_string.Trim(';') };
                object file;
                builder.TryGetValue("Data Source", out file);
                Inner.ConnectionString = string.Format("Data Source={0};Version=3;BinaryGUID=False;DateTimeFormat=ISO8601", file);
            }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void Open()
        {
            Inner.Open();
            using (var cmd = Inner.CreateCommand())
            {
                // SQL Server waits for a lock rather than failing at once.
                cmd.CommandText = "PRAGMA busy_timeout = 5000";
                cmd.ExecuteNonQuery();
            }
        }

        public override void Close() { Inner.Close(); }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The requested isolation level is ignored and every transaction is serializable,
            // unlike SQL Server, which uses the level the caller asks for.
            return new StandInTransaction(this, Inner.BeginTransaction(IsolationLevel.Serializable));
        }

        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }

        public override DataTable GetSchema(string collectionName) { return Inner.GetSchema(collectionName); }
        public override DataTable GetSchema(string collectionName, string[] restrictionValues) { return Inner.GetSchema(collectionName, restrictionValues); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection _cn;
        internal readonly SqliteTransaction Inner;

        internal StandInTransaction(StandInConnection cn, SqliteTransaction tx) { _cn = cn; Inner = tx; }

        protected override DbConnection DbConnection { get { return _cn; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInCommand : DbCommand
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private StandInConnection _cn;
        private StandInTransaction _tx;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }

        protected override DbConnection DbConnection
        {
            get { return _cn; }
            set { _cn = (StandInConnection)value; _inner.Connection = _cn == null ? null : _cn.Inner; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _tx; }
            set { _tx = (StandInTransaction)value; _inner.Transaction = _tx == null ? null : _tx.Inner; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }

        public override void Cancel() { _inner.Cancel(); }
        public override void Prepare() { PrepareInner(); _inner.Prepare(); }
        protected override DbParameter CreateDbParameter() { return _inner.CreateParameter(); }

        public override int ExecuteNonQuery() { PrepareInner(); return Run(() => _inner.ExecuteNonQuery()); }
        public override object ExecuteScalar() { PrepareInner(); return Run(() => _inner.ExecuteScalar()); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { PrepareInner(); return Run(() => _inner.ExecuteReader(behavior)); }

        private void PrepareInner()
        {
            _inner.CommandText = StandInSql.Rewrite(CommandText, _inner.Parameters);
        }

        /// <summary>
        /// A lock that SQLite cannot get in time is reported as SQL Server reports a deadlock.
        /// </summary>
        private static T Run<T>(Func<T> axn)
        {
            try
            {
                return axn();
            }
            catch (SqliteException ex) when (ex.ErrorCode == SQLiteErrorCode.Busy || ex.ErrorCode == SQLiteErrorCode.Locked)
            {
                // SQL Server reports a deadlock as a SqlException whose Number is 1205; here it is
                // a plain DbException that carries only the message text, so code that catches
                // SqlException or checks that number will not see it.
                throw new StandInException("Transaction was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction. (" + ex.Message + ")", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInException : DbException
    {
        public StandInException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// T-SQL to SQLite.
    /// </summary>
    public static class StandInSql
    {
        private static readonly Regex _top = new Regex(@"^(\s*select\s+)top\s*\(?\s*(\d+)\s*\)?\s+", RegexOptions.IgnoreCase);
        private static readonly Regex _max = new Regex(@"\(\s*max\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex _create_table = new Regex(@"^\s*create\s+table\b", RegexOptions.IgnoreCase);
        private static readonly Regex _text_type = new Regex(@"\b(n?varchar|n?char|n?text)\b(\s*\(\s*(\d+|max)\s*\))?", RegexOptions.IgnoreCase);
        private static readonly Regex _braced_guid = new Regex(@"'\{([0-9a-f]{8}(?:-[0-9a-f]{4}){3}-[0-9a-f]{12})\}'", RegexOptions.IgnoreCase);
        private static readonly Regex _getdate = new Regex(@"\bgetdate\s*\(\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex _add_pk = new Regex(@"^\s*alter\s+table\s+(\S+)\s+add\s+constraint\s+(\S+)\s+primary\s+key\s*(?:clustered\s*)?(\([^)]*\))\s*;?\s*$", RegexOptions.IgnoreCase);

        public static string Rewrite(string sql, DbParameterCollection parameters)
        {
            if (string.IsNullOrEmpty(sql)) return sql;

            Match m = _add_pk.Match(sql);
            if (m.Success)
            {
                // The key becomes a unique index, so unlike a SQL Server primary key, its columns
                // are not made NOT NULL and may hold NULL in several rows.
                return string.Format("CREATE UNIQUE INDEX {0} ON {1} {2}", m.Groups[2].Value, m.Groups[1].Value, m.Groups[3].Value);
            }

            m = _top.Match(sql);
            if (m.Success)
            {
                sql = m.Groups[1].Value + sql.Substring(m.Length).TrimEnd().TrimEnd(';') + " LIMIT " + m.Groups[2].Value;
            }
            if (_create_table.IsMatch(sql))
            {
                sql = _text_type.Replace(sql, "$0 COLLATE NOCASE");
            }
            sql = _max.Replace(sql, string.Empty);
            sql = _getdate.Replace(sql, "datetime('now','localtime')");
            sql = _braced_guid.Replace(sql, "'$1'");
            return BindPositional(sql, parameters);
        }

        /// <summary>
        /// Each "?" outside quotes becomes the name of the parameter at its position.
        /// </summary>
        private static string BindPositional(string sql, DbParameterCollection parameters)
        {
            if (sql.IndexOf('?') < 0 || parameters.Count == 0) return sql;
            var sb = new StringBuilder(sql.Length + 50);
            bool in_quote = false;
            int n = 0;
            foreach (char c in sql)
            {
                if (c == '\'') in_quote = !in_quote;
                if (c == '?' && !in_quote && n < parameters.Count)
                {
                    DbParameter p = parameters[n++];
                    if (string.IsNullOrEmpty(p.ParameterName)) p.ParameterName = "@p" + n;
                    if (!p.ParameterName.StartsWith("@")) p.ParameterName = "@" + p.ParameterName;
                    sb.Append(p.ParameterName);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
