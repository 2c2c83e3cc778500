namespace SqlServerDriver.Backend.Sql.SqlReader.Statements;

/// <summary>
/// One outcome of an executed batch: a result set, an update count, a message or an error
/// </summary>
public interface IExecutedStatement
{
}
