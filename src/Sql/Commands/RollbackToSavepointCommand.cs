/*
 * Rolls back to a named savepoint, guarded by @@TRANCOUNT; the name passes through EscapeSqlId
 * before it is placed in the SQL text.
 */
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class RollbackToSavepointCommand : NonQueryCommand
{
    public RollbackToSavepointCommand(SqlConnection connection, string savepointName) : 
        base(connection, System.Data.CommandType.Text, GetCommandText(savepointName))
    {
    }

    private static string GetCommandText(string savepointName)
    {
        return $"IF @@TRANCOUNT > 0 ROLLBACK TRAN {savepointName.EscapeSqlId()}";
    }
}
