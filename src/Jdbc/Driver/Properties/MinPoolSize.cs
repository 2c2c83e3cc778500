/*
 * Describes the optional connection key for the pool's smallest connection count. It defaults to
 * "0" and has no synonyms and no fixed choices.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class MinPoolSize : IDriverProperty
{
    /// <summary>
    /// The provider stores this name in lowercase, so "min pool size" matches too.
    /// </summary>
    public string Name => "Min Pool Size";

    public string DefaultValue => "0";

    public IEnumerable<string> Choices => System.Array.Empty<string>();

    public IEnumerable<string> Synonyms => System.Array.Empty<string>();

    public bool Required => false;

    public string Description => "The minimum number of connections that are allowed in the pool";
}
