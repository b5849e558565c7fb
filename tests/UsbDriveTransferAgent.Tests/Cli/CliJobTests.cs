using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using PELRAVEL.EL.AgentManagement.Client;
using PELRAVEL.EL.AgentManagement.Client.Interfaces;
using PELRAVEL.EL.AgentManagement.Client.Setup;
using PELRAVEL.EL.AgentManagement.Domain.Enums;
using PELRAVEL.EL.AgentRegistration.Cli;
using PELRAVEL.EL.AgentRegistration.Cli.Configuration;
using PELRAVEL.EL.AgentRegistration.Cli.Extension;
using PELRAVEL.EL.AgentRegistration.Cli.Models.Requests;
using PELRAVEL.EL.AgentRegistration.Cli.Processing;
using PELRAVEL.EL.AgentRegistration.Cli.Processing.Vmex;
using PELRAVEL.EL.AgentRegistration.Cli.Providers;
using ServerStandIn;
using UsbDriveTransferAgent.Tests.Helpers;
using AgentType = PELRAVEL.EL.AgentRegistration.Cli.Models.AgentType;

namespace UsbDriveTransferAgent.Tests.Cli;

/// <summary>
/// Console.Out is process-wide, so while RunProgram has it redirected, anything that tests in other
/// collections write would end up in the captured text. DisableParallelization keeps this
/// collection from running alongside any other.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class ConsoleCollection
{
    public const string Name = "Console";
}

/// <summary>
/// IClassFixture gives every test in the class the same StandInFixture instance, so agents
/// registered by earlier tests stay in its state. Each assertion therefore reads the agent by the
/// id its own test got back, never by counts.
/// </summary>
[Collection(ConsoleCollection.Name)]
public class CliJobTests : IClassFixture<StandInFixture>
{
    /// <summary>
    /// Passed into every Configuration built here; no assertion reads it back.
    /// </summary>
    private static readonly Guid AgencyId = Guid.Parse("3f2c8f2e-1111-4222-8333-444455556666");
    private readonly StandInFixture _standIn;

    public CliJobTests(StandInFixture standIn) => _standIn = standIn;

    private AgentManagementState State => _standIn.GetService<AgentManagementState>();

    /// <summary>
    /// Runs the CLI assembly's entry point in this process with the given arguments and returns
    /// what it printed, one trimmed, non-empty line per entry.
    /// </summary>
    private static string[] RunProgram(params string[] args)
    {
        var output = new StringWriter();
        var original = Console.Out;
        Console.SetOut(output);
        try
        {
            // MethodInfo.Invoke wraps anything the program throws in a TargetInvocationException.
            typeof(Agent).Assembly.EntryPoint!.Invoke(null, new object[] { args });
        }
        catch (TargetInvocationException exception)
        {
            // Rethrows the program's own exception with its stack trace kept, so
            // Assert.Throws<ValidationException> sees the real type and not the reflection
            // wrapper.
            ExceptionDispatchInfo.Capture(exception.InnerException!).Throw();
        }
        finally
        {
            // Restored in finally so a throwing run cannot leave later tests writing into this
            // StringWriter.
            Console.SetOut(original);
        }
        // TrimEntries also strips the \r of Windows line ends; for example, "Ok\r\n<id>\r\n" gives
        // ["Ok", "<id>"].
        return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    /// <summary>
    /// Hands back the same certificate on every call, standing in for a lookup in the machine
    /// store.
    /// </summary>
    private sealed class TestCertificateProvider(X509Certificate2 certificate) : ICertificateProvider
    {
        public X509Certificate2 GetCertificate() => certificate;
    }

    /// <summary>
    /// The on-prem registrations of Program, with the LocalMachine store (Windows-only) replaced by
    /// a certificate the test makes.
    /// </summary>
    private ServiceProvider OnPremServices()
    {
        var services = new ServiceCollection();
        services.AddElOnPrem(new Configuration { BaseUri = _standIn.BaseUri, AgencyId = AgencyId, OnPrem = true, CertificateCommonName = "ABC" });
        // Registered after AddElOnPrem. Microsoft's container resolves the last registration of a
        // service type, so this provider wins over whatever AddElOnPrem added.
        services.AddSingleton<ICertificateProvider>(new TestCertificateProvider(TestCertificates.Create("on-prem-client")));
        return services.BuildServiceProvider();
    }

    [Fact]
    public void RegistersFromInstallationPackage()
    {
        var package = TestCertificates.CreateInstallationPackage(_standIn.BaseUri, StandInFixture.AccessCode);

        var lines = RunProgram("-p", package, "-c", StandInFixture.AccessCode, "-n", "PackageAgent");

        // The program is expected to print the status first and the new agent's id second;
        // Guid.Parse throws if the second line is not a GUID.
        Assert.Equal("Ok", lines[0]);
        var agent = State.Agents[Guid.Parse(lines[1])];
        Assert.Equal(AgentStatus.Active, agent.Status);
        Assert.Equal(PELRAVEL.EL.AgentManagement.Domain.Enums.AgentType.UsbTransferAgent, agent.AgentType);
    }

    [Fact]
    public async Task PackageWithImportSignsCsrBuiltFromPackageTemplate()
    {
        var package = TestCertificates.CreateInstallationPackage(_standIn.BaseUri, StandInFixture.AccessCode);
        var configuration = new Configuration();
        configuration.RegistrationConfig.InstallationPackagePath = package;
        configuration.RegistrationConfig.Code = StandInFixture.AccessCode;
        configuration.RegistrationConfig.ImportCertificateMode = ImportCertificateMode.WindowsStore;
        configuration.RegistrationConfig.ImportCertificateCommonName = "agent1";
        var services = new ServiceCollection();
        // Awaited because AddElCloud is asynchronous; the strategy it registers is built from the
        // package path and the access code set above.
        await services.AddElCloud(configuration);
        await using var provider = services.BuildServiceProvider();
        var strategy = provider.GetRequiredService<IAgentRegistrationStrategy>();
        var newAgent = new NewAgentDto
        {
            AgentType = AgentType.UsbTransferAgent, FriendlyName = "agent", Code = StandInFixture.AccessCode,
            ImportCertificateMode = ImportCertificateMode.WindowsStore, CertificateDetails = configuration.GetCertificateDetails()
        };

        var added = await strategy.RegisterAgent(newAgent, "correlation");
        // Signing takes the result of the registration step, so the two calls must run in this
        // order.
        var signed = await strategy.SignAgent(newAgent, added!, "correlation");

        using var certificate = X509Certificate2.CreateFromPem(signed!.Certificate);
        // CN comes from ImportCertificateCommonName; the test expects the remaining parts of the
        // subject to come from the template in the package.
        Assert.Equal("CN=agent1, O=Org, C=GB", certificate.Subject);
        Assert.Equal(signed.CertificateSerialNumber, certificate.SerialNumber);
        using var key = System.Security.Cryptography.RSA.Create();
        // The returned private key is in PKCS#1 RSAPrivateKey form. Comparing its
        // SubjectPublicKeyInfo bytes with the certificate's public key proves the certificate was
        // issued for this key.
        key.ImportRSAPrivateKey(signed.PrivateKey, out _);
        Assert.Equal(key.ExportSubjectPublicKeyInfo(), certificate.GetRSAPublicKey()!.ExportSubjectPublicKeyInfo());
    }

    [Fact]
    public async Task RegistersOnPrem()
    {
        await using var provider = OnPremServices();

        var (status, agentId, certificateData) = await provider.GetRequiredService<IAgent>().RegisterAgent(new NewAgentDto
        {
            AgentType = AgentType.UsbTransferAgent, FriendlyName = "on-prem", MachineName = "machine", Code = StandInFixture.AccessCode
        });

        Assert.Equal(AgentRegistrationStatus.Ok, status);
        // On-prem registration hands back no certificate data.
        Assert.Null(certificateData);
        Assert.Equal(AgentStatus.Active, State.Agents[agentId].Status);
        Assert.Equal("machine", State.Agents[agentId].MachineName);
    }

    [Fact]
    public async Task OnPremClientFromCertificateDataRegistersAndRefusesUntrustedServers()
    {
        using var certificate = TestCertificates.Create("data-client");
        var services = new ServiceCollection();
        services.AddElOnPrem(new Configuration { BaseUri = _standIn.BaseUri, AgencyId = AgencyId, OnPrem = true, CertificateCommonName = "ABC" });
        // Replaces the settings that AddElOnPrem registered, so the client takes its certificate
        // from base64 PFX data protected by the password "pw".
        services.AddSingleton(new AgentManagementClientSettings
        {
            BaseUrl = _standIn.BaseUri, IsOnPremise = true,
            CertificateData = Convert.ToBase64String(certificate.Export(X509ContentType.Pkcs12, "pw")), CertificatePassword = "pw"
        });
        await using var provider = services.BuildServiceProvider();

        var (status, _, _) = await provider.GetRequiredService<IAgent>().RegisterAgent(new NewAgentDto
        {
            AgentType = AgentType.UsbTransferAgent, FriendlyName = "from-data", Code = StandInFixture.AccessCode
        });
        // The handler built for the client named after IAgentManagementHttpClient comes wrapped in
        // DelegatingHandlers; the loop unwraps them down to the primary handler.
        var handler = provider.GetRequiredService<IHttpMessageHandlerFactory>().CreateHandler(nameof(IAgentManagementHttpClient));
        while (handler is DelegatingHandler delegating) handler = delegating.InnerHandler!;
        // The cast throws if the primary handler is anything other than HttpClientHandler, which
        // fails the test.
        var primary = (HttpClientHandler)handler;

        Assert.Equal(AgentRegistrationStatus.Ok, status);
        // Compared by thumbprint: the handler must carry exactly the certificate that was supplied
        // as data.
        Assert.Equal(certificate.GetCertHashString(), primary.ClientCertificates[0].GetCertHashString());
        // Calling the validation callback with a chain error must return false, meaning a server
        // whose chain does not validate is refused.
        Assert.False(primary.ServerCertificateCustomValidationCallback!(new HttpRequestMessage(), certificate, null, SslPolicyErrors.RemoteCertificateChainErrors));
    }

    [Fact]
    public async Task WrongAccessCodeFailsRegistration()
    {
        await using var provider = OnPremServices();

        var (status, agentId, _) = await provider.GetRequiredService<IAgent>().RegisterAgent(new NewAgentDto
        {
            AgentType = AgentType.UsbTransferAgent, FriendlyName = "on-prem", Code = "wrong"
        });

        // Comparing the two values as one tuple checks the status and the empty id together.
        Assert.Equal((AgentRegistrationStatus.Failed, Guid.Empty), (status, agentId));
    }

    [Fact]
    public async Task RegistersWithVmexUpToCertificateInstall()
    {
        // The slash-separated CsrTemplate "/CN=vagent/O=org" is expected to reappear as the
        // subject "CN=vagent, O=org".
        var configuration = new Configuration { BaseUri = _standIn.BaseUri, AgencyId = AgencyId, IdentityManagerType = IdentityManagerType.Vmex, CsrTemplate = "/CN=vagent/O=org" };
        var services = new ServiceCollection();
        services.AddVmex(configuration);
        await using var provider = services.BuildServiceProvider();
        var strategy = provider.GetRequiredService<IAgentRegistrationStrategy>();
        var newAgent = new NewAgentDto
        {
            AgentType = AgentType.UsbTransferAgent, FriendlyName = "vmex", Code = StandInFixture.AccessCode,
            ImportCertificateMode = ImportCertificateMode.WindowsStore, CertificateDetails = configuration.GetCertificateDetails(),
            IdentityManagerType = IdentityManagerType.Vmex
        };

        var added = await strategy.RegisterAgent(newAgent, "correlation");
        var signed = await strategy.SignAgent(newAgent, added!, "correlation");
        // Completion needs the serial number issued at signing, so it runs after SignAgent.
        var completed = await strategy.CompleteAgentRegistration(newAgent, added!, signed!.CertificateSerialNumber!, "correlation");

        using var certificate = X509Certificate2.CreateFromPem(signed.Certificate);
        Assert.Equal("CN=vagent, O=org", certificate.Subject);
        Assert.Equal(signed.CertificateSerialNumber, completed!.CertificateSerialNumber);
        Assert.Equal(AgentStatus.Active, State.Agents[added!.Id].Status);
    }

    [Fact]
    public async Task RevokesAgent()
    {
        await using var provider = OnPremServices();
        var agent = provider.GetRequiredService<IAgent>();
        var (_, agentId, _) = await agent.RegisterAgent(new NewAgentDto
        {
            AgentType = AgentType.UsbTransferAgent, FriendlyName = "to-revoke", Code = StandInFixture.AccessCode
        });

        Assert.Equal((AgentRegistrationStatus.Ok, agentId), await agent.RevokeAgent(agentId));
        Assert.False(State.Agents.ContainsKey(agentId));
        // A second revoke meets 404, which is a plain failure.
        Assert.Equal((AgentRegistrationStatus.Failed, Guid.Empty), await agent.RevokeAgent(agentId));
    }

    private sealed class StatusHandler(HttpStatusCode statusCode, string body = "") : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(statusCode) { Content = new StringContent(body) });
    }

    [Fact]
    public async Task VmexErrorWithPlainTextBodyKeepsStatusAndText()
    {
        var identity = new VmexIdentity(new HttpClient(new StatusHandler(HttpStatusCode.BadRequest, "code expired")) { BaseAddress = _standIn.BaseUri });

        var exception = await Assert.ThrowsAsync<HttpRequestException>(() => identity.RegisterAgent(new AddAgentRequestInternal(), "code"));

        // HttpRequestException.StatusCode is nullable, so the expected value is cast to match.
        Assert.Equal((HttpStatusCode?)HttpStatusCode.BadRequest, exception.StatusCode);
        // The plain-text body must survive into the exception message.
        Assert.Contains("code expired", exception.Message);
    }

    [Fact]
    public async Task RevokeAnsweredUnauthorizedGivesUnauthorized()
    {
        var client = new AgentManagementHttpClient(new HttpClient(new StatusHandler(HttpStatusCode.Unauthorized)) { BaseAddress = _standIn.BaseUri },
            NullLogger<AgentManagementHttpClient>.Instance);
        var agent = new Agent(new VmelIdentity(client), null!, NullLogger<Agent>.Instance);

        // A 401 answer to the revoke request maps to Unauthorized with an empty id.
        Assert.Equal((AgentRegistrationStatus.Unauthorized, Guid.Empty), await agent.RevokeAgent(Guid.NewGuid()));
    }

    [Theory]
    [InlineData("Invalid argument: -n. All arguments must have a value.", "-n")]
    public void BadCommandLineStopsWithValidatorMessage(string message, params string[] args)
    {
        // "-n" given with no value. xUnit binds the extra InlineData value to the params array,
        // and Assert.Throws demands the exact ValidationException type, which RunProgram rethrows
        // unwrapped.
        var exception = Assert.Throws<ValidationException>(() => RunProgram(args));

        Assert.Contains(message, exception.Message);
    }
}
