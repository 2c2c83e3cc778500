/*
 * Turns implicit transactions off, so each statement is committed on its own.
 */
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class EnableAutoCommitCommand : NonQueryCommand
{
    public EnableAutoCommitCommand(SqlConnection connection) : base(connection,
        System.Data.CommandType.Text, "set implicit_transactions off")
    {
    }
}
