/*
 * Describes the optional Encrypt connection setting, with no synonyms: its value is one of true,
 * false, yes or no, all as text, and it defaults to "true".
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class Encrypt : IDriverProperty
{
    public string Name => "Encrypt";

    public string DefaultValue => "true";

    public IEnumerable<string> Choices => new[] { "true", "false", "yes", "no" };

    public IEnumerable<string> Synonyms => Array.Empty<string>();

    public bool Required => false;

    public string Description =>
        "When true, SQL Server uses SSL encryption for all data sent between the client and server if the server has a certificate installed";
}
