/*
 * Stand-in for SQL Server (see SqlServerStandInConnection): a transaction of the stand-in
 * connection, carried out by a SQLite transaction. EF requires Connection to be the connection
 * the transaction was begun on.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlServerStandInTransaction : DbTransaction
    {
        private readonly SqlServerStandInConnection _connection;

        internal SqlServerStandInTransaction(SqlServerStandInConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; }

        protected override DbConnection DbConnection => _connection;

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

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
