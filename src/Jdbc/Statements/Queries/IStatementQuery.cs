/*
 * A query that can say whether it needs a server cursor and can be cancelled.
 */
namespace SqlServerDriver.Backend.Jdbc.Statements.Queries;

internal interface IStatementQuery
{
    bool ShouldUseServerCursor();

    void Cancel();
}
