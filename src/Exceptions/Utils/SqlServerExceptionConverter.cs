/*
 * Turns SQL Server client exceptions and errors into DbmsException objects that carry the message,
 * the error number and a state code from SqlServerErrorStateCodeProvider.
 */
using JdbcDriver.Backend.Contracts.Exceptions;
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Exceptions.Utils;

public class SqlServerExceptionConverter : IExceptionConverter
{
    public DbmsException? AsDbmsException(Exception exception)
    {
        // An exception that is not a SqlException yields null, not a wrapper, so callers can tell
        // it was not converted.
        return exception is SqlException sqlException
            ? new DbmsException(sqlException.Message, sqlException.Number, SqlServerErrorStateCodeProvider.GetStateCode(sqlException))
            : null;
    }

    public static DbmsException AsDbmsException(SqlError sqlError)
    {
        return new DbmsException(sqlError.Message, sqlError.Number, SqlServerErrorStateCodeProvider.GetStateCode(sqlError));
    }
}
