/*
 * Describes the optional "Integrated Security" connection setting, also accepted as
 * Trusted_Connection: its value is one of true, false, yes, no or sspi, and it defaults to
 * "false".
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class IntegratedSecurity : IDriverProperty
{
    public string Name => "Integrated Security";

    public string DefaultValue => "false";

    public IEnumerable<string> Choices => new[] { "true", "false", "yes", "no", "sspi" };

    public IEnumerable<string> Synonyms => new[] { "Trusted_Connection" };

    public bool Required => false;

    public string Description =>
        "When false, User ID and Password are specified in the connection. When true, the current Windows account credentials are used for authentication.";
}
