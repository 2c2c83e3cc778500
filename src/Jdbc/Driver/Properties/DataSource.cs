/*
 * Describes the "Data Source" connection setting, also accepted as Server, Address, Addr or
 * "Network Address"; of the property classes here, it alone is marked Required, and its default is
 * empty.
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class DataSource : IDriverProperty
{
    public string Name => "Data Source";

    public string DefaultValue => string.Empty;

    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => new[] { "Server", "Address", "Addr", "Network Address" };

    public bool Required => true;

    public string Description =>
        "The name or network address of the instance of SQL Server to which to connect";
}
