/*
 * Maps a JDBC result set holdability to SET CURSOR_CLOSE_ON_COMMIT. Holding cursors over a commit
 * turns the option OFF, and closing them at commit turns it ON.
 */
using JdbcDriver.Backend.Contracts.Enums;
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class SetHoldabilityCommand : NonQueryCommand
{
    public SetHoldabilityCommand(SqlConnection connection, JdbcResultSetHoldability holdability) : 
        base(connection, System.Data.CommandType.Text, GetCommandText(holdability))
    {
    }

    private static string GetCommandText(JdbcResultSetHoldability holdability)
    {
        // Any other enum value throws ArgumentOutOfRangeException inside the base constructor
        // call, so no command is created.
        return holdability switch
        {
            JdbcResultSetHoldability.HoldCursorsOverCommit => "SET CURSOR_CLOSE_ON_COMMIT OFF",
            JdbcResultSetHoldability.CloseCursorsAtCommit => "SET CURSOR_CLOSE_ON_COMMIT ON",
            _ => throw new ArgumentOutOfRangeException(nameof(holdability), holdability, null!)
        };
    }
}
