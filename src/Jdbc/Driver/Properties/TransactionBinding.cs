/*
 * Describes the optional key that controls how a connection is tied to an enlisted transaction. It
 * has two choices and defaults to "Implicit Unbind".
 */
using System.Collections.Generic;
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class TransactionBinding : IDriverProperty
{
    public string Name => "Transaction Binding";

    public string DefaultValue => "Implicit Unbind";

    /// <summary>
    /// Both choices contain spaces, and the default is spelled exactly like the first choice.
    /// </summary>
    public IEnumerable<string> Choices => new[]
    {
        "Implicit Unbind",
        "Explicit Unbind"
    };

    public IEnumerable<string> Synonyms => System.Array.Empty<string>();

    public bool Required => false;

    public string Description =>
        "Controls connection association with an enlisted System.Transactions transaction";
}
