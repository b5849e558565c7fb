/*
 * Makes throwaway self-signed RSA certificates and password-protected installation package zips
 * for the tests.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace UsbDriveTransferAgent.Tests.Helpers;

public static class TestCertificates
{
    public static X509Certificate2 Create(string commonName, DateTimeOffset? notAfter = null)
    {
        using var key = RSA.Create(2048);
        // Each call creates a new 2048-bit key, so no two certificates share a key.
        var request = new CertificateRequest($"CN={commonName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Validity starts one day back, so the certificate is already valid even if clocks differ
        // slightly.
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), notAfter ?? DateTimeOffset.UtcNow.AddYears(1));
    }

    /// <summary>
    /// An installation package as the registration CLI reads it: a zip protected by the code,
    /// holding config.json and certificate.pfx (password: the code), plus any extra entries.
    /// </summary>
    public static string CreateInstallationPackage(Uri baseUri, string code, params string[] extraEntries)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("package").FullName, "package.zip");
        // The triple-dollar raw string keeps single braces as literal JSON and interpolates only
        // {{{baseUri}}}.
        var config = $$$"""
            {"AgencyId":"3f2c8f2e-1111-4222-8333-444455556666","BaseUri":"{{{baseUri}}}","AgentType":"usbTransferAgent",
             "IsOnPremise":false,"CsrTemplate":{"CN":"ignored","O":"Org","C":"GB"}}
            """;
        // Setting Password makes SharpZipLib encrypt the entries with the code. The package must
        // be read with the same code.
        using var zip = new ZipOutputStream(File.Create(path)) { Password = code };
        void Add(string name, byte[] content)
        {
            zip.PutNextEntry(new ZipEntry(name));
            zip.Write(content);
            zip.CloseEntry();
        }
        Add("config.json", Encoding.UTF8.GetBytes(config));
        using var certificate = Create("package-client");
        // The PFX is exported with the code as its password, so one code opens both the zip and
        // the certificate.
        Add("certificate.pfx", certificate.Export(X509ContentType.Pkcs12, code));
        // Each extra entry holds a single byte. Only its name matters to the extractor's entry
        // check.
        foreach (var entry in extraEntries) Add(entry, new byte[] { 1 });
        return path;
    }
}
