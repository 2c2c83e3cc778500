/*
 * Describes the optional key for trusting the server certificate. It defaults to "false" and
 * accepts true/false as well as yes/no.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class TrustServerCertificate : IDriverProperty
{
    public string Name => "Trust Server Certificate";

    public string DefaultValue => "false";

    public IEnumerable<string> Choices => new[]
    {
        "true",
        "false",
        "yes",
        "no"
    };

    /// <summary>
    /// This spaceless synonym lets "TrustServerCertificate" in any letter case find this property,
    /// as well as the spaced name.
    /// </summary>
    public IEnumerable<string> Synonyms => new[]
    {
        "TrustServerCertificate"
    };

    public bool Required => false;

    public string Description =>
        "When set to true, SSL is used to encrypt the channel when bypassing walking the certificate chain to validate trust";
}
