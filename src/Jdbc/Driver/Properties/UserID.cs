/*
 * Describes the optional login account key. It has an empty default and the short synonym "UID".
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class UserID : IDriverProperty
{
    public string Name => "User ID";

    public string DefaultValue => string.Empty;

    public IEnumerable<string> Choices => System.Array.Empty<string>();

    /// <summary>
    /// The provider maps the lowercased "uid" to this same property.
    /// </summary>
    public IEnumerable<string> Synonyms => new[]
    {
        "UID"
    };

    public bool Required => false;

    public string Description => "The SQL Server login account";
}
