/*
 * Describes the optional connection pooling key. It defaults to "true", so pooling is on unless it
 * is turned off.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class Pooling : IDriverProperty
{
    public string Name => "Pooling";

    public string DefaultValue => "true";

    /// <summary>
    /// Yes/no is accepted as well as true/false. The name itself is the only lookup key.
    /// </summary>
    public IEnumerable<string> Choices => new[]
    {
        "true",
        "false",
        "yes",
        "no"
    };

    public IEnumerable<string> Synonyms => System.Array.Empty<string>();

    public bool Required => false;

    public string Description =>
        "When the value of this key is set to true, any newly created connection will be added to the pool when closed by the application";
}
