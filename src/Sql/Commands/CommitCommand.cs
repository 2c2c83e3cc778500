/*
 * Commits the current transaction, but only when @@TRANCOUNT shows one is open.
 */
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class CommitCommand : NonQueryCommand
{
    public CommitCommand(SqlConnection connection) : base(connection, System.Data.CommandType.Text, "IF @@TRANCOUNT > 0 COMMIT TRAN")
    {
    }
}
