/*
 * Switches the session database with USE, doubling every ']' so the name stays inside its
 * brackets.
 */
using Microsoft.Data.SqlClient;

namespace SqlServerDriver.Backend.Sql.Commands;

internal class SetCatalogCommand : NonQueryCommand
{
    public SetCatalogCommand(SqlConnection connection, string catalog) : base(connection, System.Data.CommandType.Text,
        $"USE [{catalog?.Replace("]", "]]")}]")
    {
    }
}
