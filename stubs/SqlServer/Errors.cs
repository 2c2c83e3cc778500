// Stand-in SQL Server (not SQL Server): SQLite's errors told as SQL Server's numbers and messages.
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer.StandIn;

internal static class Errors
{
    public static (int number, string message) Map(Exception exception, SqliteConnection db)
    {
        if (exception is ServerError error)
            return (error.Number, error.Message);
        var text = exception.Message;
        Match m;
        if ((m = Regex.Match(text, @"no such table: (?:\w+\.)?([\w$#]+)")).Success)
            return (208, $"Invalid object name '{m.Groups[1].Value}'.");
        if ((m = Regex.Match(text, @"no such column: ([\w$#.]+)")).Success)
            return (207, $"Invalid column name '{m.Groups[1].Value}'.");
        if ((m = Regex.Match(text, @"near ""([^""]*)"": syntax error")).Success)
            return (102, $"Incorrect syntax near '{m.Groups[1].Value}'.");
        if (text.Contains("syntax error") || text.Contains("incomplete input") || text.Contains("unrecognized token"))
            return (102, "Incorrect syntax near the end of the statement.");
        if ((m = Regex.Match(text, @"UNIQUE constraint failed: (\w+)\.([\w., ]+)")).Success)
        {
            var table = m.Groups[1].Value;
            var columns = m.Groups[2].Value.Split(", ").Select(c => c.Split('.')[^1]).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Unlike SQL Server, which names the real constraint and gives the duplicate key
            // value, message 2627 here always says PK_ plus the table name and gives no value.
            return columns.SetEquals(PrimaryKey(db, table))
                ? (2627, $"Violation of PRIMARY KEY constraint 'PK_{table}'. Cannot insert duplicate key in object 'dbo.{table}'.")
                : (2601, $"Cannot insert duplicate key row in object 'dbo.{table}' with unique index.");
        }

        if (text.Contains("FOREIGN KEY constraint failed"))
            return (547, "The statement conflicted with the FOREIGN KEY constraint.");
        if ((m = Regex.Match(text, @"NOT NULL constraint failed: (\w+)\.(\w+)")).Success)
            return (515, $"Cannot insert the value NULL into column '{m.Groups[2].Value}', table '{m.Groups[1].Value}'; column does not allow nulls.");
        if ((m = Regex.Match(text, @"no such savepoint: ([^']+)")).Success)
            return (6401, $"Cannot roll back {m.Groups[1].Value}. No transaction or savepoint of that name was found.");
        // Errors not matched above become number 50000 with SQLite's own text rather than a real
        // server error.
        return (50000, text);
    }

    public static List<string> PrimaryKey(SqliteConnection db, string table)
    {
        using var command = db.CreateCommand();
        command.CommandText = "SELECT name FROM pragma_table_info($t) WHERE pk > 0 ORDER BY pk";
        command.Parameters.AddWithValue("$t", table);
        using var reader = command.ExecuteReader();
        var columns = new List<string>();
        while (reader.Read())
            columns.Add(reader.GetString(0));
        return columns;
    }
}
