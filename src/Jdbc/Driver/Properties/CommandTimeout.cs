/*
 * Describes the optional "Command Timeout" connection setting, with no synonyms or fixed choices:
 * it holds a number of seconds kept as text, and it defaults to "30".
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class CommandTimeout : IDriverProperty
{
    public string Name => "Command Timeout";

    public string DefaultValue => "30";


    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => Array.Empty<string>();

    public bool Required => false;

    public string Description =>
        "The wait time (in seconds) before terminating the attempt to execute a command and generating an error";
}
