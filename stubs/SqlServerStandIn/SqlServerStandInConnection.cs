/*
 * Stand-in for SQL Server, which does not run on these machines: a DbConnection over a SQLite
 * database file. Each SQL Server schema is a SQLite database in a file next to the main one
 * (<file>.<schema>), attached under the schema's name whenever the connection opens. Commands
 * rewrite the T-SQL that EF Core's SQL Server provider sends into SQLite's SQL.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlServerStandInConnection : DbConnection
    {
        private readonly string _path;

        public SqlServerStandInConnection(string path)
        {
            _path = path;
            // Not pooled, so that every open starts without attachments.
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            // Ids are stored as text, as Microsoft.Data.Sqlite binds Guid parameters; version 7 ids
            // are time-ordered, as SQL Server's sequential ones are. Registered once, the function
            // holds for every open.
            Inner.CreateFunction("newsequentialid", () => Guid.CreateVersion7());
        }

        internal SqliteConnection Inner { get; }

        // EF parses this as a SQL Server connection string.
        public override string ConnectionString
        {
            get => "Data Source=" + _path;
            set => throw new NotSupportedException();
        }

        public override string Database => Inner.Database;

        public override string DataSource => _path;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => Inner.State;

        public override void Open()
        {
            Inner.Open();
            var prefix = Path.GetFileName(_path) + ".";
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(_path)), prefix + "*"))
            {
                // Skips the main file, which the pattern matches too, and SQLite's journals.
                var name = Path.GetFileName(file);
                if (name.Length > prefix.Length && !name.Substring(prefix.Length).Contains('-'))
                {
                    Attach(name.Substring(prefix.Length));
                }
            }
        }

        public override void Close() => Inner.Close();

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
            => new SqlServerStandInTransaction(this, Inner.BeginTransaction(isolationLevel));

        protected override DbCommand CreateDbCommand() => new SqlServerStandInCommand { Connection = this };

        // CREATE SCHEMA: a schema exists once its file does, and every existing one is attached.
        internal void EnsureSchema(string schema)
        {
            if (!File.Exists(_path + "." + schema))
            {
                Attach(schema);
            }
        }

        private void Attach(string schema)
        {
            using var command = Inner.CreateCommand();
            command.CommandText = "ATTACH DATABASE @file AS [" + schema + "];";
            command.Parameters.AddWithValue("@file", _path + "." + schema);
            command.ExecuteNonQuery();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
