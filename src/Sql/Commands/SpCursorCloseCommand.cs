/*
 * Calls sp_cursorclose with a single integer @cursor parameter at position 0, set through
 * UseCursorHandle, to release a server cursor by its handle.
 */
using System.Data;
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class SpCursorCloseCommand : NonQueryCommand
{
    private const string CursorParameter = "@cursor";
    
    public SpCursorCloseCommand(SqlConnection connection) : 
        base(connection, CommandType.StoredProcedure, "sp_cursorclose")
    {
    }

    public void UseCursorHandle(int handle)
    {
        var parameter = new SqlParameter
        {
            ParameterName = CursorParameter,
            SqlDbType = SqlDbType.Int,
            Value = handle
        };
        AddParameter(parameter, 0);
    }
}
