/*
 * Describes the optional "Attestation Protocol" connection setting, with no synonyms: its value is
 * one of NotSpecified, AAS or HGS, and it defaults to NotSpecified.
 */
using JdbcDriver.Backend.Contracts.Interfaces;

namespace SqlServerDriver.Backend.Jdbc.Driver.Properties;

internal class AttestationProtocol : IDriverProperty
{
    public string Name => "Attestation Protocol";

    public string DefaultValue => "NotSpecified";

    public IEnumerable<string> Choices => new[] { "NotSpecified", "AAS", "HGS" };

    public IEnumerable<string> Synonyms => Array.Empty<string>();

    public bool Required => false;

    public string Description => "Specifies an attestation protocol";
}
