/*
 * Describes the optional password key. It has an empty default and the short synonym "PWD", which
 * the provider maps to this same property.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class Password : IDriverProperty
{
    public string Name => "Password";

    /// <summary>
    /// The default is an empty string, not null.
    /// </summary>
    public string DefaultValue => string.Empty;

    public IEnumerable<string> Choices => System.Array.Empty<string>();

    public IEnumerable<string> Synonyms => new[]
    {
        "PWD"
    };

    public bool Required => false;

    public string Description =>
        "When false, User ID and Password are specified in the connection. When true, the current Windows account credentials are used for authentication.";
}
