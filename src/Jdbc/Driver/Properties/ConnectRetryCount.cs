/*
 * Describes the optional "Connect Retry Count" connection setting, also accepted as
 * ConnectRetryCount: it is a free numeric value held as text, and it defaults to "1".
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class ConnectRetryCount : IDriverProperty
{
    public string Name => "Connect Retry Count";

    public string DefaultValue => "1";

    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => new[] { "ConnectRetryCount" };

    public bool Required => false;

    public string Description =>
        "Controls the number of reconnection attempts after the client identifies an idle connection failure";
}
