/*
 * Describes the optional "Failover Partner" connection setting, a free-text server name with no
 * synonyms or fixed choices that defaults to empty.
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class FailoverPartner : IDriverProperty
{
    public string Name => "Failover Partner";

    public string DefaultValue => string.Empty;

    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => Array.Empty<string>();

    public bool Required => false;

    public string Description => "The name of the failover partner server where database mirroring is configured";
}
