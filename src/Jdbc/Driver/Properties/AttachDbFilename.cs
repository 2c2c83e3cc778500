/*
 * Describes the optional AttachDBFilename connection setting, which holds a free-text database
 * file path with no fixed choices, defaults to empty, and is also accepted as "Extended
 * Properties" or "Initial File Name".
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class AttachDbFilename : IDriverProperty
{
    public string Name => "AttachDBFilename";

    public string DefaultValue => string.Empty;

    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => new[] { "Extended Properties", "Initial File Name" };

    public bool Required => false;

    public string Description =>
        "The name of the primary database file, including the full path name of an attachable database";
}
