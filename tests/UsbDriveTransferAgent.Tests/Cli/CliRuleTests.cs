/*
 * Tests for the registration CLI's rules. They feed argument arrays and configurations through the
 * two validators and check the exact error messages. They also open an installation package that
 * has one entry too many, and check the string-chunking helper. Last, they check that the agent
 * management HTTP client turns a 400 answer into an exception that carries the status and the
 * correlation id it sent.
 */
using System.Net;
using PELRAVEL.EL.AgentManagement.Client;
using PELRAVEL.EL.AgentManagement.Client.Exceptions;
using PELRAVEL.EL.AgentManagement.Domain.Requests.Agent;
using Microsoft.Extensions.Logging.Abstractions;
using PELRAVEL.EL.AgentRegistration.Cli.Configuration;
using PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage;
using PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage.Processors;
using PELRAVEL.EL.AgentRegistration.Cli.Providers;
using PELRAVEL.EL.AgentRegistration.Cli.Tools;
using PELRAVEL.EL.AgentRegistration.Cli.Validators;
using UsbDriveTransferAgent.Tests.Helpers;
using AgentType = PELRAVEL.EL.AgentRegistration.Cli.Models.AgentType;

namespace UsbDriveTransferAgent.Tests.Cli;

public class CliRuleTests
{
    private const string Agency = "3f2c8f2e-1111-4222-8333-444455556666";

    /// <summary>
    /// Each row gives the expected error first and the CLI arguments after it. A null expected
    /// error means the arguments must validate with no errors at all.
    /// </summary>
    [Theory]
    [InlineData("When using VMEX Client, uri must be set.",
        "-imt", "Vmex", "-a", Agency, "-n", "A", "-t", "UsbTransferAgent", "-c", "C", "-ct", "/CN=a", "--importCertificateMode", "WindowsStore")]
    [InlineData("When using installation package, path, code and agent name must be set.",
        "-p", "package.zip", "-c", "C", "-n", "A", "-o", "true")]
    [InlineData(null,
        "-imt", "Vmex", "-a", Agency, "-n", "A", "-t", "UsbTransferAgent", "-c", "C", "-ct", "/CN=a", "--url", "http://127.0.0.1/", "--importCertificateMode", "WindowsStore")]
    public void CommandLineArgsValidatorChecksEachMode(string expectedError, params string[] args)
    {
        var errors = new CommandLineArgsValidator().Validate(args).Errors;

        // Assert.Single demands exactly one error. The expected text only has to appear inside
        // that message, not equal it.
        if (expectedError == null) Assert.Empty(errors);
        else Assert.Contains(expectedError, Assert.Single(errors).ErrorMessage);
    }

    /// <summary>
    /// Builds an on-prem registration that passes with zero errors, as the first assertion below
    /// checks. Each case then changes one copy of it, so any error can be tied to that change.
    /// </summary>
    private static Configuration OnPremRegistration()
    {
        var configuration = new Configuration { AgencyId = Guid.Parse(Agency), OnPrem = true, CertificateCommonName = "thumb", BaseUri = new Uri("http://127.0.0.1/") };
        configuration.RegistrationConfig.AgentName = "agent";
        configuration.RegistrationConfig.AgentType = AgentType.UsbTransferAgent;
        configuration.RegistrationConfig.Code = "code";
        return configuration;
    }

    [Fact]
    public void ConfigurationValidatorRulesPerMode()
    {
        var validator = new ConfigurationValidator();
        string[] Errors(Configuration configuration) => validator.Validate(configuration).Errors.Select(e => e.ErrorMessage).ToArray();

        Assert.Empty(Errors(OnPremRegistration()));

        var revokeWithName = OnPremRegistration();
        // AgentName is still "agent" from the base configuration, so setting a revoke id produces
        // the revoke-with-name error.
        revokeWithName.RevokeConfig.AgentId = Guid.NewGuid();
        Assert.Contains("Invalid arguments. When revoking, agent name cannot be set.", Errors(revokeWithName));

        var onPremImport = OnPremRegistration();
        onPremImport.RegistrationConfig.ImportCertificateMode = ImportCertificateMode.WindowsStore;
        Assert.Contains("Invalid arguments. When registering on-prem, import certificate must be disabled.", Errors(onPremImport));

        var cloudImportBadName = OnPremRegistration();
        // Turning on-prem off moves this configuration out of the on-prem import rule, so the
        // space in the common name is what gets reported.
        cloudImportBadName.OnPrem = false;
        cloudImportBadName.RegistrationConfig.ImportCertificateMode = ImportCertificateMode.WindowsStore;
        cloudImportBadName.RegistrationConfig.ImportCertificateCommonName = "bad name";
        Assert.Contains("Certificate name can only contain letters, numbers, hyphens, underscores, and dots.", Errors(cloudImportBadName));

        var vmexWithoutCommonName = OnPremRegistration();
        vmexWithoutCommonName.OnPrem = false;
        vmexWithoutCommonName.IdentityManagerType = IdentityManagerType.Vmex;
        vmexWithoutCommonName.CsrTemplate = "/O=org";
        vmexWithoutCommonName.RegistrationConfig.ImportCertificateMode = ImportCertificateMode.WindowsStore;
        // Assert.Equal on the whole array requires this name error to be the only message produced
        // for this configuration.
        Assert.Equal(new[] { "Certificate name can only contain letters, numbers, hyphens, underscores, and dots." }, Errors(vmexWithoutCommonName));
    }

    [Fact]
    public void InstallationPackageWithStrayFileIsRejected()
    {
        // The package holds config.json, certificate.pfx and the extra "extra.txt". The extractor
        // must reject the unexpected entry when it reads the subject name.
        var package = TestCertificates.CreateInstallationPackage(new Uri("http://127.0.0.1/"), "code", "extra.txt");
        var extractor = new InstallationPackageExtractor(package, "code", new ConfigFileProcessor(), new CertificateFileProcessor());

        Assert.Throws<InvalidOperationException>(() => extractor.GetSubjectName("agent"));
    }

    [Fact]
    public void StringHelperSeparatesChunks()
    {
        // "ABCDE" split every 2 characters gives "AB", "CD" and a shorter last chunk "E". A chunk
        // size of 0 returns the input unchanged.
        Assert.Equal("AB:CD:E", StringHelper.AddCharSeparator("ABCDE", 2, ':'));
        Assert.Equal("ABCDE", StringHelper.AddCharSeparator("ABCDE", 0, ':'));
    }

    /// <summary>
    /// Every request gets a 400 with a small JSON body. The request's correlation header is echoed
    /// back. HttpHeaders.GetValues throws when that header is absent, so the client must send it
    /// for the test to get this far.
    /// </summary>
    private sealed class ProblemHandler : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = new HttpResponseMessage(HttpStatusCode.BadRequest) { Content = new StringContent("""{"title":"bad"}""") };
            response.Headers.Add("x-pelravel-correlation-id", request.Headers.GetValues("x-pelravel-correlation-id"));
            return Task.FromResult(response);
        }
    }

    [Fact]
    public async Task UnexpectedStatusThrowsAgentManagementException()
    {
        var client = new AgentManagementHttpClient(new HttpClient(new ProblemHandler()) { BaseAddress = new Uri("http://127.0.0.1/") },
            NullLogger<AgentManagementHttpClient>.Instance);

        // The request body is empty because the handler ignores it. Only the status code and the
        // correlation id "corr-1" are checked on the exception.
        var exception = await Assert.ThrowsAsync<AgentManagementException>(() => client.SignAgent(new SignAgentRequest(), "code", "corr-1"));

        Assert.Equal(HttpStatusCode.BadRequest, exception.StatusCode);
        Assert.Equal("corr-1", exception.CorrelationId);
    }
}
