/*
 * Describes the optional "Connect Timeout" connection setting, also accepted as "Connection
 * Timeout" or "Timeout": it holds a number of seconds with no fixed choices, and it defaults to
 * "15".
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class ConnectTimeout : IDriverProperty
{
    public string Name => "Connect Timeout";

    public string DefaultValue => "15";

    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => new[] { "Connection Timeout", "Timeout" };

    public bool Required => false;

    public string Description =>
        "The length of time (in seconds) to wait for a connection to the server before terminating the attempt and generating an error";
}
