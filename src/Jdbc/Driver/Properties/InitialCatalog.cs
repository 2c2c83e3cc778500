/*
 * Describes the optional "Initial Catalog" connection setting, also accepted as Database: it takes
 * a free-text name, and it defaults to empty.
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class InitialCatalog : IDriverProperty
{
    public string Name => "Initial Catalog";

    public string DefaultValue => string.Empty;

    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => new[] { "Database" };

    public bool Required => false;

    public string Description => "The name of the database";
}
