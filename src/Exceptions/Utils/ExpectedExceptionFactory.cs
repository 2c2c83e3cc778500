/*
 * Static helpers that each build and return a new ExpectedException with a fixed message for one
 * driver error case, so callers share the same wording. None of them throws; the caller decides
 * when to throw.
 */
using JdbcDriver.Backend.Contracts.Exceptions;

namespace SqlServerDriver.Backend.Exceptions.Utils;

public static class ExpectedExceptionFactory
{
    public static ExpectedException InvalidStatementHoldability()
    {
        return new ExpectedException("Statement holdability must be the same as Connection holdability");
    }
    /// <summary>
    /// The raw type code is put into the message as given, so 99 yields "Invalid SQL type (99)".
    /// </summary>
    public static ExpectedException InvalidSqlType(int type)
    {
        return new ExpectedException($"Invalid SQL type ({type})");
    }
    public static ExpectedException CantGetSchema()
    {
        return new ExpectedException("Error getting default schema name");
    }
    public static ExpectedException NoCurrentRow()
    {
        return new ExpectedException("There is no current row");
    }
    public static ExpectedException ParameterIsNotSet(int index)
    {
        return new ExpectedException($"Parameter with index {index} is not set");
    }
    public static ExpectedException QueryNotSupportedBecauseOfServerVersion()
    {
        return new ExpectedException("Requested query is not supported at current server version");
    }
    /// <summary>
    /// The operation text is joined in as is. ResultSetReceived and ResultSetNotReceived differ
    /// only by the leading "No".
    /// </summary>
    public static ExpectedException ResultSetReceived(string operation)
    {
        return new ExpectedException("Result Set was created from " + operation + " operation");
    }
    public static ExpectedException ResultSetNotReceived(string operation)
    {
        return new ExpectedException("No Result Set was created from " + operation + " operation");
    }
    /// <summary>
    /// The name and index overloads give different messages, for example "Column with name = id was
    /// not found" versus "Column with index = 2 was not found".
    /// </summary>
    public static ExpectedException ColumnNotFound(string columnName)
    {
        return new ExpectedException("Column with name = " + columnName + " was not found");
    }
    public static ExpectedException ColumnNotFound(int columnIndex)
    {
        return new ExpectedException($"Column with index = {columnIndex} was not found");
    }
}
