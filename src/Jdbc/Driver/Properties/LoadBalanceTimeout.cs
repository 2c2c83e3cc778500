/*
 * Describes the optional "Load Balance Timeout" connection setting, also accepted as "Connection
 * Lifetime": it holds a number of seconds with no fixed choices, and it defaults to "0".
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class LoadBalanceTimeout : IDriverProperty
{
    public string Name => "Load Balance Timeout";

    public string DefaultValue => "0";

    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => new[] { "Connection Lifetime" };

    public bool Required => false;

    public string Description =>
        "When a connection is returned to the pool, its creation time is compared with the current time, and the connection is destroyed if that time span (in seconds) exceeds the value specified by Connection Lifetime";
}
