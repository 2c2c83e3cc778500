/*
 * Describes the optional Authentication connection setting, with no synonyms and an empty default:
 * the listed choices are "Active Directory Integrated", "Active Directory Password" and "Sql
 * Password".
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class Authentication : IDriverProperty
{
    public string Name => "Authentication";

    public string DefaultValue => string.Empty;

    public IEnumerable<string> Choices => new[]
        { "Active Directory Integrated", "Active Directory Password", "Sql Password" };

    public IEnumerable<string> Synonyms => Array.Empty<string>();

    public bool Required => false;

    public string Description =>
        "The authentication method used for Connecting to SQL Database By Using Azure Active Directory Authentication";
}
