/*
 * Describes the optional key for the expected type system version. It has five named choices and
 * an empty default string.
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class TypeSystemVersion : IDriverProperty
{
    public string Name => "Type System Version";

    public string DefaultValue => string.Empty;

    /// <summary>
    /// The choices are display strings with spaces, such as "SQL Server 2012", and none of them is
    /// set as the default.
    /// </summary>
    public IEnumerable<string> Choices => new[]
    {
        "Latest",
        "SQL Server 2000",
        "SQL Server 2005",
        "SQL Server 2008",
        "SQL Server 2012"
    };

    public IEnumerable<string> Synonyms => System.Array.Empty<string>();

    public bool Required => false;

    public string Description => "A string value that indicates the type system the application expects";
}
