/*
 * Describes the optional replication key. It defaults to "false" and has no synonyms.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class Replication : IDriverProperty
{
    public string Name => "Replication";

    public string DefaultValue => "false";

    /// <summary>
    /// An empty Choices list means no fixed set of values is offered for this key.
    /// </summary>
    public IEnumerable<string> Choices => System.Array.Empty<string>();

    public IEnumerable<string> Synonyms => System.Array.Empty<string>();

    public bool Required => false;

    public string Description => "true if replication is supported using the connection";
}
