/*
 * Describes the optional "Connect Retry Interval" connection setting, also accepted as
 * ConnectRetryInterval: it is a free numeric value held as text, and it defaults to "10".
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class ConnectRetryInterval : IDriverProperty
{
    public string Name => "Connect Retry Interval";

    public string DefaultValue => "10";

    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => new[] { "ConnectRetryInterval" };

    public bool Required => false;

    public string Description =>
        "Specifies the time between each connection retry attempt (ConnectRetryCount)";
}
