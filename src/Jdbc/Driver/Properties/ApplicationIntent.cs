/*
 * Describes the optional ApplicationIntent connection setting, also accepted as "Application
 * Intent": its value must be ReadOnly or ReadWrite, and it defaults to ReadWrite.
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class ApplicationIntent : IDriverProperty
{
    public string Name => "ApplicationIntent";

    public string DefaultValue => "ReadWrite";

    public IEnumerable<string> Choices => new[] { "ReadOnly", "ReadWrite" };

    public IEnumerable<string> Synonyms => new[] { "Application Intent" };

    public bool Required => false;

    public string Description =>
        "Declares the application workload type when connecting to a server";
}
