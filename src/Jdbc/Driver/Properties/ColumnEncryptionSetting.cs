/*
 * Describes the optional "Column Encryption Setting" connection setting, with no synonyms: its
 * value must be Enabled or Disabled, and it defaults to Disabled.
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class ColumnEncryptionSetting : IDriverProperty
{
    public string Name => "Column Encryption Setting";

    public string DefaultValue => "Disabled";

    public IEnumerable<string> Choices => new[] { "Enabled", "Disabled" };

    public IEnumerable<string> Synonyms => Array.Empty<string>();

    public bool Required => false;

    public string Description => "Enables or disables Always Encrypted functionality for the connection";
}
