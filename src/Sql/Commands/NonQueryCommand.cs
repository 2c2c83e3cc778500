/*
 * Runs a command through ExecuteNonQuery and returns the affected row count; nothing is left
 * unread, so Drain has no work.
 */
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class NonQueryCommand : CommandBase<int>
{
    public NonQueryCommand(SqlConnection connection, System.Data.CommandType commandType, string commandText) : 
        base(connection, commandType, commandText)
    {
    }

    public override void Drain()
    {
    }

    protected override int DoExecute(SqlCommand command)
    {
        return command.ExecuteNonQuery();
    }
}
