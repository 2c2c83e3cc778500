/*
 * Turns implicit transactions on, so statements stay uncommitted until an explicit commit.
 */
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class DisableAutoCommitCommand : NonQueryCommand
{
    public DisableAutoCommitCommand(SqlConnection connection) : base(connection,
        System.Data.CommandType.Text, "set implicit_transactions on")
    {
    }
}
