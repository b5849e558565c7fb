/*
 * Reads a password-protected zip installation package to override configuration fields and to
 * obtain a subject name and a certificate. Each public method reopens the file at packagePath as a
 * zip and gets an entry stream from GetEntryStreamFromZipFile, which sets the password and checks
 * entry names before the lookup. That stream then goes to the config or certificate processor.
 * Only the constructor fields persist between calls, so the methods can be called in any order.
 */
using System.Collections;

using ICSharpCode.SharpZipLib.Zip;

using PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage.Processors;

using System.Security.Cryptography.X509Certificates;

namespace PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage;

internal class InstallationPackageExtractor
{
    private readonly string packagePath;
    private readonly string packagePassword;
    private readonly ConfigFileProcessor configFileProcessor;
    private readonly CertificateFileProcessor certificateFileProcessor;

    public InstallationPackageExtractor(string packagePath, string packagePassword, ConfigFileProcessor configFileProcessor, CertificateFileProcessor certificateFileProcessor)
    {
        this.packagePath = packagePath;
        this.packagePassword = packagePassword;
        this.configFileProcessor = configFileProcessor;
        this.certificateFileProcessor = certificateFileProcessor;
    }

    /// <summary>
    /// Changes four fields of the passed instance in place and returns that same object; other
    /// fields keep their values. new Uri throws if BaseUri is not a valid absolute URI.
    /// </summary>
    public async Task<Configuration.Configuration> OverrideConfiguration(Configuration.Configuration configuration)
    {
        await using var fileStream = File.Open(packagePath, FileMode.Open);
        using var zipFile = new ZipFile(fileStream);
        await using var configStream = GetEntryStreamFromZipFile(zipFile, "config.json");

        var config = await configFileProcessor.GetConfigurationFromStream(configStream);

        configuration.AgencyId = config.AgencyId;
        configuration.OnPrem = config.IsOnPremise;
        configuration.BaseUri = new Uri(config.BaseUri);
        configuration.RegistrationConfig.AgentType = config.AgentType;

        return configuration;
    }

    public string GetSubjectName(string optionValue)
    {
        // FileMode.Open throws if the package file does not exist.
        using var fileStream = File.Open(packagePath, FileMode.Open);
        using var zipFile = new ZipFile(fileStream);
        using var stream = GetEntryStreamFromZipFile(zipFile, "config.json");

        // Result blocks on the async call, so its exceptions arrive wrapped in an
        // AggregateException.
        return configFileProcessor.GetSubjectNameFromStream(stream, optionValue).Result;
    }

    public X509Certificate2 GetCertificate(string optionValue)
    {
        using var fileStream = File.Open(packagePath, FileMode.Open);
        using var zipFile = new ZipFile(fileStream);
        using var stream = GetEntryStreamFromZipFile(zipFile, "certificate.pfx");

        return certificateFileProcessor.GetCertificateFromStream(stream, optionValue);
    }

    private Stream GetEntryStreamFromZipFile(ZipFile zipFile, string entryName)
    {
        // The password is set before any entry is read, so encrypted entries can be decrypted.
        zipFile.Password = packagePassword;

        ValidateInstallationPackageAndThrow(zipFile);

        // GetEntry finds entries by name; a package without this file is rejected.
        var entry = zipFile.GetEntry(entryName) ?? throw new InvalidOperationException("The installation package must contain exactly two files: config.json and certificate.pfx.");
        return zipFile.GetInputStream(entry);
    }

    /// <summary>
    /// A ZipFile enumerates ZipEntry objects, which is why it can be passed here as a plain
    /// IEnumerable.
    /// </summary>
    static void ValidateInstallationPackageAndThrow(IEnumerable zipFile)
    {
        // Only stray names are rejected: an archive lacking one of the two files, or holding one
        // name twice, still passes here.
        bool hasOtherFiles = zipFile.Cast<ZipEntry>()
            .Any(zipEntry =>
                zipEntry.Name is not "config.json" and not "certificate.pfx");

        if (hasOtherFiles)
        {
            throw new InvalidOperationException("The installation package must contain exactly two files: config.json and certificate.pfx.");
        }
    }
}
