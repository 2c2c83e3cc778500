/*
 * Describes the optional connection key for the pool's largest connection count. It defaults to
 * "100" and has no synonyms and no fixed choices.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class MaxPoolSize : IDriverProperty
{
    public string Name => "Max Pool Size";

    /// <summary>
    /// The number is stored as text, as every property value here is.
    /// </summary>
    public string DefaultValue => "100";

    public IEnumerable<string> Choices => System.Array.Empty<string>();

    public IEnumerable<string> Synonyms => System.Array.Empty<string>();

    public bool Required => false;

    public string Description => "The maximum number of connections that are allowed in the pool";
}
