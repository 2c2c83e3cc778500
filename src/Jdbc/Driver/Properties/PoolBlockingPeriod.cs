/*
 * Describes the optional key for the pool blocking period. It has three named choices and defaults
 * to "Auto".
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class PoolBlockingPeriod : IDriverProperty
{
    /// <summary>
    /// Unlike most properties here, this name has no spaces and there is no spaced synonym, so only
    /// "poolblockingperiod", in any letter case, matches.
    /// </summary>
    public string Name => "PoolBlockingPeriod";

    public string DefaultValue => "Auto";

    public IEnumerable<string> Choices => new[]
    {
        "Auto",
        "AlwaysBlock",
        "NeverBlock"
    };

    public IEnumerable<string> Synonyms => System.Array.Empty<string>();

    public bool Required => false;

    public string Description => "Sets the blocking period behavior for a connection pool";
}
