/*
 * Holds an input value with its SqlDbType. The type arrives as an int, and construction throws
 * unless that int is a defined SqlDbType member.
 */
using System.Data;
using SqlServerDriver.Backend.Exceptions.Utils;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Jdbc.Statements.Parameters.Models;

public class PendingInputValue
{
    public SqlDbType Type { get; }

    public object Value { get; }

    public PendingInputValue(object value, int type)
    {
        if (!IsValidSqlType(type))
            throw ExpectedExceptionFactory.InvalidSqlType(type);

        Type = (SqlDbType) type;
        Value = value;
    }

    private bool IsValidSqlType(int type)
    {
        return CachedEnum<SqlDbType>.IsDefined(type);
    }
}
