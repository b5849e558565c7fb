/*
 * Drives agent registration against the identity client in three steps and installs the resulting
 * certificate into the local machine's personal store. RegisterAgent sends the machine details and
 * returns the agent's Id and MachineId. SignAgent reuses those ids with a CSR from the CSR
 * provider and puts the CSR's private key on the sign response. InstallCertificate pairs a
 * certificate with such key bytes and returns its thumbprint and serial. CompleteAgentRegistration
 * reports the serial back. With ImportCertificateMode Disabled, no CSR or serial is sent.
 */
using PELRAVEL.EL.AgentRegistration.Cli.Configuration;
using PELRAVEL.EL.AgentRegistration.Cli.Csr;
using PELRAVEL.EL.AgentRegistration.Cli.Models;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Requests;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Responses;
using PELRAVEL.EL.AgentRegistration.Cli.Tools;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PELRAVEL.EL.AgentRegistration.Cli.Processing
{
    public class CloudAgentRegistrationStrategy : IAgentRegistrationStrategy
    {
        private readonly IIdentity _client;
        private readonly IAgentCsrProvider _agentCsrProvider;

        public CloudAgentRegistrationStrategy(IIdentity client, IAgentCsrProvider agentCsrProvider)
        {
            _client = client;
            _agentCsrProvider = agentCsrProvider;
        }

        /// <summary>
        /// A blank certificate yields (null, null) without touching the store. Otherwise the input
        /// may be PEM-wrapped or bare base64 DER, and the key bytes must be a PKCS#1 RSA private
        /// key.
        /// </summary>
        public (string, string) InstallCertificate(string certificate, byte[] privateKeyBytes)
        {
            if (string.IsNullOrWhiteSpace(certificate))
            {
                return (null, null);
            }
            var cleanedCertificateString = certificate.Replace("-----BEGIN CERTIFICATE-----", string.Empty).Replace("-----END CERTIFICATE-----", string.Empty).Trim();

            using var rsaKey = RSA.Create();
            rsaKey.ImportRSAPrivateKey(privateKeyBytes, out _);

            // The certificate is bound to the key, exported as PFX and re-imported below, so the
            // stored entry carries a persisted key instead of the in-memory one.
            var certBytes = new X509Certificate2(Convert.FromBase64String(cleanedCertificateString)).CopyWithPrivateKey(rsaKey).Export(X509ContentType.Pfx);

            // MachineKeySet keeps the private key in the machine key store and PersistKeySet keeps
            // its key file after this object is released, so it lives with the LocalMachine store
            // entry.
            var finalCert = new X509Certificate2(certBytes, "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);

            using var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(finalCert);

            // Other certificates whose subject matches this one's CN are removed whatever their
            // validity (validOnly is false). This leaves the newly added thumbprint as the entry
            // for that name.
            var certsToRemove = store.Certificates.Find(X509FindType.FindBySubjectName, GetCommonNameFromCertificate(finalCert), false)
                .Where(x => x.Thumbprint != finalCert.Thumbprint).ToArray();
            store.RemoveRange(new X509Certificate2Collection(certsToRemove));

            store.Close();
            return (finalCert.Thumbprint, finalCert.SerialNumber);
        }

        /// <summary>
        /// Splits the subject at commas and returns the first part starting with CN= (any case);
        /// for example, "CN=agent01, O=X, C=PL" gives "agent01". It throws if there is no CN part.
        /// </summary>
        private string GetCommonNameFromCertificate(X509Certificate2 certificate)
        {
            var subjectParts = certificate.Subject.Split(',');

            foreach (var part in subjectParts)
            {
                var trimmedPart = part.Trim();
                if (trimmedPart.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                {
                    return trimmedPart.Substring("CN=".Length);
                }
            }

            throw new Exception("Common Name (CN) not found in certificate subject.");
        }

        public async Task<CompleteAgentRegistrationResponseInternal> CompleteAgentRegistration(NewAgentDto newAgentDto, AddAgentResponseInternal registerAgent, string certificateSerialNumber, string corId)
        {
            // Only when import is enabled is the serial sent on; otherwise CertificateSerialNumber
            // stays null whatever was passed in.
            CompleteAgentRegistrationRequestInternal completeRegisterRequest = new()
            {
                MachineId = registerAgent.MachineId,
                Id = registerAgent.Id,
                CertificateSerialNumber = GetCertificateSerialNumber(newAgentDto, certificateSerialNumber)
            };

            return await _client.RegisterAgentCompleted(completeRegisterRequest, newAgentDto.Code, corId);
        }

        public async Task<SignAgentResponseInternal> SignAgent(NewAgentDto newAgentDto, AddAgentResponseInternal registerAgent, string corId)
        {
            // Null when ImportCertificateMode is Disabled, so both Csr and the returned PrivateKey
            // are then null.
            var csrRequest = GetCsr(newAgentDto);

            var signRequest = new SignAgentRequestInternal
            {
                Id = registerAgent.Id,
                MachineId = registerAgent.MachineId,
                Csr = csrRequest?.CsrRequest
            };


            var signResponse = await _client.SignAgent(signRequest, newAgentDto.Code, corId);
            // The key that the CSR was made from is kept on the response for the caller, since the
            // identity client only receives the CSR.
            signResponse.PrivateKey = csrRequest?.RsaBytes;
            return signResponse;
        }

        /// <summary>
        /// First step: its returned Id and MachineId feed SignAgent and CompleteAgentRegistration.
        /// </summary>
        public async Task<AddAgentResponseInternal> RegisterAgent(NewAgentDto newAgentDto, string corId)
        {
            var addAgentRequest = new AddAgentRequestInternal
            {
                AgentType = newAgentDto.AgentType,
                FriendlyName = newAgentDto.FriendlyName,
                MachineName = newAgentDto.MachineName,
            };

            return await _client.RegisterAgent(addAgentRequest, newAgentDto.Code, corId);
        }

        private AgentCsrResponse GetCsr(NewAgentDto newAgentDto)
        {
            if (newAgentDto.ImportCertificateMode == ImportCertificateMode.Disabled)
                return null;

            return _agentCsrProvider.GetCsr(new AgentCsrRequest { CsrDetails = newAgentDto.CertificateDetails });
        }

        private static string GetCertificateSerialNumber(NewAgentDto newAgentDto, string certificateSerialNumber) =>
            newAgentDto.ImportCertificateMode == ImportCertificateMode.Disabled ? null : certificateSerialNumber;
    }
}
