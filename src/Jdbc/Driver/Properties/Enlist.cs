/*
 * Describes the optional Enlist connection setting, with no synonyms: its value is the text "true"
 * or "false", and it defaults to "true".
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class Enlist : IDriverProperty
{
    public string Name => "Enlist";

    public string DefaultValue => "true";

    public IEnumerable<string> Choices => new[] { "true", "false" };

    public IEnumerable<string> Synonyms => Array.Empty<string>();

    public bool Required => false;

    public string Description =>
        "true indicates that the SQL Server connection pooler automatically enlists the connection in the creation thread's current transaction context";
}
