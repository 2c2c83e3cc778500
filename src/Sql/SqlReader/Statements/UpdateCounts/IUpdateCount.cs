/*
 * A batch outcome reporting how many rows a statement affected.
 */
namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.UpdateCounts;

public interface IUpdateCount : IExecutedStatement
{
    int RowsAffected { get; }
}
