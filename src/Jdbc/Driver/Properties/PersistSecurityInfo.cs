/*
 * Describes the optional key that controls whether security information such as the password is
 * kept with the connection. It defaults to "false".
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class PersistSecurityInfo : IDriverProperty
{
    public string Name => "Persist Security Info";

    public string DefaultValue => "false";

    /// <summary>
    /// Four spellings are accepted. The description treats "no" like "false", so yes/no works as an
    /// alternative to true/false.
    /// </summary>
    public IEnumerable<string> Choices => new[]
    {
        "true",
        "false",
        "yes",
        "no"
    };

    public IEnumerable<string> Synonyms => new[]
    {
        "PersistSecurityInfo"
    };

    public bool Required => false;

    public string Description =>
        "When set to false or no, security-sensitive information, such as the password, is not returned as part of the connection if the connection is open or has ever been in an open state";
}
