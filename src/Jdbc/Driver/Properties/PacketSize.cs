/*
 * Describes the optional key for the network packet size in bytes. It defaults to "8000" and has
 * no synonyms and no fixed choices.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class PacketSize : IDriverProperty
{
    public string Name => "Packet Size";

    /// <summary>
    /// The default is kept as text, and no range is checked here.
    /// </summary>
    public string DefaultValue => "8000";

    public IEnumerable<string> Choices => System.Array.Empty<string>();

    public IEnumerable<string> Synonyms => System.Array.Empty<string>();

    public bool Required => false;

    public string Description => "Size in bytes of the network packets used to communicate with an instance of SQL Server";
}
