/*
 * Describes the optional "IP Address Preference" connection setting, also accepted as
 * IPAddressPreference: its value is IPv4First, IPv6First or UsePlatformDefault, and it defaults to
 * IPv4First.
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class IPAddressPreference : IDriverProperty
{
    public string Name => "IP Address Preference";

    public string DefaultValue => "IPv4First";

    public IEnumerable<string> Choices => new[] { "IPv4First", "IPv6First", "UsePlatformDefault" };

    public IEnumerable<string> Synonyms => new[] { "IPAddressPreference" };

    public bool Required => false;

    public string Description => "IP address preference";
}
