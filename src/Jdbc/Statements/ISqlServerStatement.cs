/*
 * Callbacks a statement receives when one of its result sets is created or closed.
 */
namespace SqlServerDriver.Backend.Jdbc.Statements;

internal interface ISqlServerStatement
{
    void OnResultSetCreated();

    void OnResultSetClosed();
}
