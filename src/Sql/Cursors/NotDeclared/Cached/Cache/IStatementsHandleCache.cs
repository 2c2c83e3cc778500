/*
 * Maps prepared statement queries to the handle of a PreparedCursor added for them; a lookup
 * yields an int or null.
 */
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Sql.Cursors.Prepared;

namespace SqlServerDriver.Backend.Sql.Cursors.NotDeclared.Cached.Cache;

internal interface IStatementsHandleCache
{
    int? FindHandle(PreparedStatementQuery query);

    void AddHandle(PreparedCursor cursor, PreparedStatementQuery query);
}
