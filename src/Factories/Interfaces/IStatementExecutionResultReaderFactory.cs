/*
 * Builds the reader of an execution's results from the statement query and the OpenCursor that go
 * with it.
 */
using SqlServerDriver.Backend.Jdbc.Statements.Queries;
using SqlServerDriver.Backend.Jdbc.Statements.Readers;
using SqlServerDriver.Backend.Sql.Cursors.Open;

namespace SqlServerDriver.Backend.Factories.Interfaces;

internal interface IStatementExecutionResultReaderFactory
{
    StatementExecutionResultReader GetStatementResultReader(StatementQuery statementQuery, OpenCursor cursor);
}
