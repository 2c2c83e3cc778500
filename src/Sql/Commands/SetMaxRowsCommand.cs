/*
 * Applies SET ROWCOUNT so the server stops after maxRows rows; a value of 0 turns the limit off.
 */
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class SetMaxRowsCommand : NonQueryCommand
{
    public SetMaxRowsCommand(SqlConnection connection, int maxRows) : 
        base(connection, System.Data.CommandType.Text, $"SET ROWCOUNT {maxRows}")
    {
    }
}
