/*
 * Describes the optional key for the connecting workstation's name. It has the short synonym
 * "WSID" and no fixed choices.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class WorkstationID : IDriverProperty
{
    public string Name => "Workstation ID";

    /// <summary>
    /// The default is null, not an empty string, so code that reads DefaultValue must allow null.
    /// </summary>
    public string DefaultValue => null;

    public IEnumerable<string> Choices => System.Array.Empty<string>();

    public IEnumerable<string> Synonyms => new[]
    {
        "WSID"
    };

    public bool Required => false;

    public string Description => "The name of the workstation connecting to SQL Server";
}
