/*
 * A batch outcome that carries the exception its statement raised.
 */
namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.Errors;

public interface IErrorStatement : IExecutedStatement
{
    Exception Error { get; }
}
