/*
 * Builds the HTTP handler for client-certificate TLS: it takes a client certificate from the
 * settings, limits the protocol to TLS 1.2 and, for on-premise use, installs a server certificate
 * check.
 */
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using PELRAVEL.EL.AgentManagement.Client.Interfaces;

namespace PELRAVEL.EL.AgentManagement.Client.Setup;

internal class AgentManagementHttpClientHandler : HttpClientHandler
{
    public AgentManagementHttpClientHandler(AgentManagementClientSettings settings, IAgentManagementClientSettingsDecryptor? decryptor = null)
    {
        X509Certificate2 cert;
        
        // A ready X509Certificate2 takes precedence; the data and password are read only when it
        // is null.
        if (settings.Certificate != null)
        {
            cert = settings.Certificate;
        }
        else
        {
            // With a decryptor both values are decrypted first, and the data must come out as
            // Base64 PKCS #12 text.
            var certBase64Encoded = decryptor is null ? settings.CertificateData : decryptor.Decrypt(settings.CertificateData);
            var certPassword = decryptor is null ? settings.CertificatePassword : decryptor.Decrypt(settings.CertificatePassword);
            var certBytes = Convert.FromBase64String(certBase64Encoded);
            cert = new X509Certificate2(certBytes, certPassword);
        }

        // The on prem API is reached through a local proxy that inspects traffic; its certificate must
        // chain to a root this machine trusts.
        if (settings.IsOnPremise)
        {
            // The callback accepts the server certificate only when no SSL policy errors were
            // reported.
            ServerCertificateCustomValidationCallback = (_, _, _, errors) => errors == SslPolicyErrors.None;
        }
        
        // https://docs.microsoft.com/en-us/dotnet/framework/network-programming/tls
        SslProtocols = System.Security.Authentication.SslProtocols.Tls12;

        ClientCertificates.Add(cert);
    }
}
