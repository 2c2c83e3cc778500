/*
 * Declares the contract for cursors that are not yet open: running a query as an open cursor, or
 * preparing it for later execution.
 */
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Sql.Cursors.Open;
using SqlServerDriver.Backend.Sql.Cursors.Prepared;

namespace SqlServerDriver.Backend.Sql.Cursors.NotDeclared;

internal abstract class NotDeclaredCursor
{
    public abstract OpenCursor Open(StatementQuery query);

    public abstract PreparedCursor Prepare(PreparedStatementQuery query);

    internal abstract PreparedCursor Prepare(PreparedStatementQuery query, int statementHandle);
}
