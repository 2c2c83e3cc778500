/*
 * Applies SET TEXTSIZE, which limits how many bytes of large text and binary values the server
 * returns.
 */
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class SetFieldSizeCommand : NonQueryCommand
{
    public SetFieldSizeCommand(SqlConnection connection, int fieldSize) : 
        base(connection, System.Data.CommandType.Text, $"SET TEXTSIZE {fieldSize}")
    {
    }
}
