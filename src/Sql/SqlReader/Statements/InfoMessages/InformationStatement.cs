/*
 * Statement entry that wraps a single SqlClient SqlError, exposed unchanged through Message.
 */
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.InfoMessages
{
  public class InformationStatement : IInformationStatement
  {
    public SqlError Message { get; }

    public InformationStatement(SqlError message) => Message = message;
  }
}
