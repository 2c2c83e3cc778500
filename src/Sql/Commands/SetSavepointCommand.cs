/*
 * Sets a named savepoint, first opening a transaction when none is open so that SAVE TRAN has one
 * to mark.
 */
using Microsoft.Data.SqlClient;
using SqlServerDriver.Backend.Utils;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class SetSavepointCommand : NonQueryCommand
{
    public SetSavepointCommand(SqlConnection connection, string savepointName) : 
        base(connection, System.Data.CommandType.Text, GetCommandText(savepointName))
    {
    }
    
    private static string GetCommandText(string savepointName)
    {
        // If @@TRANCOUNT reads 2 right after BEGIN TRAN, one level is committed, leaving a single
        // open transaction. The savepoint name passes through EscapeSqlId.
        return "IF @@TRANCOUNT = 0 BEGIN BEGIN TRAN IF @@TRANCOUNT = 2 COMMIT TRAN END " +
               $"SAVE TRAN {savepointName.EscapeSqlId()}";
    }
}
