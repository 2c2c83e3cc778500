/*
 * Describes the optional "Enclave Attestation Url" connection setting, which takes a free-text
 * value with no synonyms or fixed choices and defaults to empty.
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class EnclaveAttestationUrl : IDriverProperty
{
    public string Name => "Enclave Attestation Url";

    public string DefaultValue => string.Empty;

    public IEnumerable<string> Choices => Array.Empty<string>();

    public IEnumerable<string> Synonyms => Array.Empty<string>();

    public bool Required => false;

    public string Description => "Url of enclave attestation";
}
