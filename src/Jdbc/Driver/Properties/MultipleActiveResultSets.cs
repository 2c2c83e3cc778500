/*
 * Describes the optional boolean key for multiple active result sets. It defaults to "false", and
 * its choices are only "true" and "false".
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class MultipleActiveResultSets : IDriverProperty
{
    public string Name => "Multiple Active Result Sets";

    public string DefaultValue => "false";

    public IEnumerable<string> Choices => new[]
    {
        "true",
        "false"
    };

    /// <summary>
    /// The provider registers this synonym as a separate lowercase key that points to the same
    /// property, so the name with or without spaces finds it.
    /// </summary>
    public IEnumerable<string> Synonyms => new[]
    {
        "MultipleActiveResultSets"
    };

    public bool Required => false;

    public string Description =>
        "When true, an application can maintain multiple active result sets (MARS). When false, an application must process or cancel all result sets from one batch before it can execute any other batch on that connection.";
}
