/*
 * Describes the optional "Current Language" connection setting, also accepted as "Language": it
 * takes free text with no fixed choices, and it defaults to empty.
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class CurrentLanguage : IDriverProperty
{
    public string Name => "Current Language";

    public string DefaultValue => string.Empty;

    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => new[] { "Language" };

    public bool Required => false;

    public string Description => "Sets the language used for database server warning or error messages";
}
