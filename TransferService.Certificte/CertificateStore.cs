/*
 * Reads a certificate thumbprint from a fixed registry value under the LocalMachine hive, then
 * finds that certificate in the LocalMachine personal (My) store and returns it or its expiry
 * date. Each call reads the registry and the store again, with nothing cached. A missing subkey, a
 * blank value or no matching certificate throws.
 */
using System;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;

namespace TransferService.Certificte
{
    public interface ICertificateStore
    {
        X509Certificate2 GetClientCertificate();

        DateTime? GetCertificateExpirationDate();
    }

    public class CertificateStore : ICertificateStore
    {
        private const string RegistrySubKeyName = @"SOFTWARE\Pritatro Solutions\USB Drive Transfer Agent";
        private const string ClientCertificateThumbprintKey = "ClientCertificateThumbprint";

        private readonly RegistryView _registryView;


        public CertificateStore()
        {
            // Choosing the view by operating system bitness makes a 32-bit process on a 64-bit
            // system read the 64-bit registry rather than the redirected 32-bit view.
            _registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
        }

        public X509Certificate2 GetClientCertificate()
        {
            string clientCertificateThumbprint = GetCertificateThumbprint(ClientCertificateThumbprintKey);

            return GetCertificateByThumbprint(StoreName.My, clientCertificateThumbprint);
        }

        private X509Certificate2 GetCertificateByThumbprint(StoreName storeName, string thumbprint)
        {
            using X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);

            store.Open(OpenFlags.ReadOnly);
            // With validOnly false, expired or untrusted certificates still match; if several
            // match, the first one is returned.
            X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, validOnly: false);

            if (certificates.Count == 0)
            {
                throw new Exception("Certificate not found - thumbprint: " + thumbprint);
            }

            return certificates[0];
        }


        private string GetCertificateThumbprint(string thumbprintKey)
        {
            using RegistryKey? parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, _registryView);
            using RegistryKey? registrySubKey = parentKey.OpenSubKey(RegistrySubKeyName, writable: false);
            if (registrySubKey == null)
            {
                throw new Exception("Subkey not found - name: " + RegistrySubKeyName);
            }

            // The value may be any registry type; ToString turns it into text, and a null or
            // whitespace result is rejected below.
            object? thumbprintValue = registrySubKey.GetValue(thumbprintKey);
            string? thumbprint = thumbprintValue?.ToString();
            if (string.IsNullOrWhiteSpace(thumbprint))
            {
                throw new Exception("Certificate thumbprint not found - thumbprint: " + thumbprint);
            }

            return thumbprint;
        }

        public DateTime? GetCertificateExpirationDate()
        {
            // Exceptions from the lookup are not caught, so the method returns null only for a
            // blank or unparseable date.
            X509Certificate2 clientCertificate = GetClientCertificate();
            // This string is the certificate's NotAfter in local time, formatted with the current
            // culture, so TryParse under the same culture reads it back.
            string? expirationDateValue = clientCertificate.GetExpirationDateString();

            if (string.IsNullOrWhiteSpace(expirationDateValue))
            {
                return null;
            }

            if (DateTime.TryParse(expirationDateValue, out DateTime expirationDate))
            {
                return expirationDate;
            }

            return null;
        }
    }
}
