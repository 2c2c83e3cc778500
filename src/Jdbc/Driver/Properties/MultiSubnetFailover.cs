/*
 * Describes the optional boolean key for multi-subnet failover. It defaults to "false", and its
 * choices are only "true" and "false".
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class MultiSubnetFailover : IDriverProperty
{
    public string Name => "Multi Subnet Failover";

    public string DefaultValue => "false";

    public IEnumerable<string> Choices => new[]
    {
        "true",
        "false"
    };

    /// <summary>
    /// This spaceless synonym is registered as its own lowercase key, so both "Multi Subnet
    /// Failover" and "MultiSubnetFailover" resolve to this property.
    /// </summary>
    public IEnumerable<string> Synonyms => new[]
    {
        "MultiSubnetFailover"
    };

    public bool Required => false;

    public string Description =>
        "Always specify multiSubnetFailover=True when connecting to the availability group listener of a SQL Server 2012 (or later) availability group or a SQL Server 2012 (or later) Failover Cluster Instance";
}
