/*
 * Stand-in for SQL Server (see SqlServerStandInConnection): a command that rewrites the T-SQL
 * EF Core's SQL Server provider sends into SQLite's SQL and runs it on the connection's SQLite
 * database, with the parameters EF set.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlServerStandInCommand : DbCommand
    {
        private const RegexOptions Options = RegexOptions.Singleline | RegexOptions.IgnoreCase;
        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlServerStandInConnection _connection;
        private SqlServerStandInTransaction _transaction;

        public override string CommandText { get; set; }

        public override int CommandTimeout
        {
            get => _inner.CommandTimeout;
            set => _inner.CommandTimeout = value;
        }

        /// <summary>
        /// The command type is stored but never read, so a StoredProcedure command still runs its
        /// text as SQL. SqlCommand would call the procedure named by the text.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set => _connection = (SqlServerStandInConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set => _transaction = (SqlServerStandInTransaction)value;
        }

        public override void Cancel() => _inner.Cancel();

        public override void Prepare() => throw new NotSupportedException();

        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Translated().ExecuteReader(behavior);

        public override int ExecuteNonQuery() => Translated().ExecuteNonQuery();

        public override object ExecuteScalar() => Translated().ExecuteScalar();

        private SqliteCommand Translated()
        {
            _inner.Connection = _connection.Inner;
            _inner.Transaction = _transaction?.Inner;
            var sql = CommandText;
            // Session settings that SQLite has no use for.
            sql = Regex.Replace(sql, @"SET\s+(IMPLICIT_TRANSACTIONS|NOCOUNT)\s+(ON|OFF);", "", Options);
            sql = Regex.Replace(sql, @"IF\s+SCHEMA_ID\(N'([^']+)'\)\s+IS\s+NULL\s+EXEC\(N'CREATE SCHEMA \[[^\]]+\];'\);", m =>
            {
                _connection.EnsureSchema(m.Groups[1].Value);
                return "";
            }, Options);
            // A table's id, or NULL while it is missing.
            sql = Regex.Replace(sql, @"OBJECT_ID\(N'(?:\[([^\]]+)\]\.)?\[([^\]]+)\]'\)", m =>
            {
                _inner.Parameters.AddWithValue("@standin_schema", m.Groups[1].Success ? m.Groups[1].Value : "main");
                _inner.Parameters.AddWithValue("@standin_table", m.Groups[2].Value);
                return "(SELECT 1 FROM pragma_table_list WHERE schema = @standin_schema AND name = @standin_table)";
            }, Options);
            sql = Regex.Replace(sql, @"\b(n?varchar|varbinary)\(max\)", "$1", Options);
            // SQLite names an index's schema on the index, not on its table.
            sql = Regex.Replace(sql, @"\b(NON)?CLUSTERED\s+INDEX\b", "INDEX", Options);
            sql = Regex.Replace(sql, @"INDEX\s+(\[[^\]]+\])\s+ON\s+(\[[^\]]+\])\.", "INDEX $2.$1 ON ", Options);
            sql = Regex.Replace(sql, @"\bN'", "'", Options);
            sql = Regex.Replace(sql, @"SELECT\s+TOP\(([^)]+)\)([^;]*)", "SELECT$2 LIMIT $1", Options);
            // A batch insert: the rows go in in _Position order, so their rowids are consecutive and
            // each new row's position is its distance from the first of them.
            sql = Regex.Replace(sql, @"MERGE\s+(\S+)\s+USING\s+\((\s*VALUES.*?)\)\s+AS\s+i\s+\(([^)]*)\)\s+ON\s+1=0\s+WHEN\s+NOT\s+MATCHED\s+THEN\s+INSERT\s+\(([^)]*)\)\s+VALUES\s+\(([^)]*)\)\s+OUTPUT\s+([^;]*);", m =>
                $"WITH i ({m.Groups[3].Value}) AS ({m.Groups[2].Value}) INSERT INTO {m.Groups[1].Value} ({m.Groups[4].Value}) SELECT {m.Groups[5].Value} FROM i ORDER BY _Position;"
                + $" SELECT {Returned(m.Groups[6].Value).Replace("i._Position", "rowid - last_insert_rowid() + changes() - 1")} FROM {m.Groups[1].Value}"
                + " WHERE rowid > last_insert_rowid() - changes() ORDER BY rowid;", Options);
            sql = Regex.Replace(sql, @"\s+OUTPUT\s+([^;]*?)\s+((?:VALUES|WHERE)\b[^;]*);", m => $" {m.Groups[2].Value} RETURNING {Returned(m.Groups[1].Value)};", Options);
            _inner.CommandText = sql;
            return _inner;
        }

        private static string Returned(string columns) => columns.Replace("INSERTED.", "");

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
