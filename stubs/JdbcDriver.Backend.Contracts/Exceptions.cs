// Stand-in for the contracts library JdbcDriver.Backend.Contracts, which can't be had here: only the types and members the project uses.
namespace JdbcDriver.Backend.Contracts.Exceptions;

/// <summary>An error the driver expects and reports to the user as it is.</summary>
public class ExpectedException(string message) : Exception(message);

/// <summary>An error of the database server, with its number and SQLState: expected, as the user's SQL caused it.</summary>
public class DbmsException(string message, int errorCode, string sqlState) : ExpectedException(message)
{
    public int ErrorCode { get; } = errorCode;

    public string SqlState { get; } = sqlState;
}

public interface IExceptionConverter
{
    DbmsException? AsDbmsException(Exception exception);
}

public static class ExceptionExtensions
{
    public static ExpectedException AsExpected(this Exception exception) =>
        exception as ExpectedException ?? new ExpectedException(exception.Message);
}
