/*
 * Marks a statement outcome that can be drained with one call.
 */
namespace SqlServerDriver.Backend.Sql.SqlReader.Statements;

internal interface ICanBeDrained
{
    void Drain();
}
