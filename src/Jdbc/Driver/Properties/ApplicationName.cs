/*
 * Describes the optional "Application Name" connection setting, also accepted as "App": it takes
 * free text with no fixed choices, and it defaults to an empty string.
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class ApplicationName : IDriverProperty
{
    public string Name => "Application Name";

    public string DefaultValue => string.Empty;

    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => new[] { "App" };

    public bool Required => false;

    public string Description => "The name of the application";
}
