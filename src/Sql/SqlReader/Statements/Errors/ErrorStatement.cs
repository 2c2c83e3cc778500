/*
 * Statement entry that only carries an exception, exposed through Error.
 */
using System;

namespace SqlServerDriver.Backend.Sql.SqlReader.Statements.Errors
{
  public class ErrorStatement : IErrorStatement
  {
    public ErrorStatement(Exception error) => Error = error;

    public Exception Error { get; }
  }
}
