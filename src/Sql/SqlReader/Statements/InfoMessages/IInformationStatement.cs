/*
 * A batch outcome that carries one server message as a SqlClient SqlError.
 */
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.InfoMessages;

public interface IInformationStatement : IExecutedStatement
{
    SqlError Message { get; }
}
