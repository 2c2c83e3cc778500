/*
 * Describes the optional boolean key for redirecting to a user instance. It defaults to "false",
 * and its choices are only "true" and "false".
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class UserInstance : IDriverProperty
{
    public string Name => "User Instance";

    public string DefaultValue => "false";

    /// <summary>
    /// Unlike some boolean keys here, yes/no is not listed, and the spaced name is the only lookup
    /// key.
    /// </summary>
    public IEnumerable<string> Choices => new[]
    {
        "true",
        "false"
    };

    public IEnumerable<string> Synonyms => System.Array.Empty<string>();

    public bool Required => false;

    public string Description =>
        "A value that indicates whether to redirect the connection from the default SQL Server Express instance to a runtime-initiated instance running under the account of the caller";
}
