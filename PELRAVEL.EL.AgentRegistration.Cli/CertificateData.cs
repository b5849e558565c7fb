/*
 * Immutable record pairing a certificate thumbprint with its serial number, compared by value.
 */
namespace PELRAVEL.EL.AgentRegistration.Cli;

public record CertificateData(string Thumbprint, string SerialNumber);
