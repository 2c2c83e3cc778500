/*
 * Rolls back the whole current transaction, but only when @@TRANCOUNT shows one is open.
 */
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class RollbackCommand : NonQueryCommand
{
    public RollbackCommand(SqlConnection connection) : 
        base(connection, System.Data.CommandType.Text, "IF @@TRANCOUNT > 0 ROLLBACK TRAN")
    {
    }
}
