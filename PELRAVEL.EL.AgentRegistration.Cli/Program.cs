/*
 * Builds configuration from a default base URI overlaid by command-line switches, validates the
 * raw arguments, binds them to Configuration, and registers the services for the chosen identity
 * manager. After validating the bound configuration and optionally adding console logging, it
 * resolves an IAgent and either revokes an agent or registers a new one. The resulting status and
 * details are printed to the console.
 */
using DeviceId;
using FluentValidation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PELRAVEL.EL.AgentRegistration.Cli;
using PELRAVEL.EL.AgentRegistration.Cli.Configuration;
using PELRAVEL.EL.AgentRegistration.Cli.Extension;
using PELRAVEL.EL.AgentRegistration.Cli.Validators;

IConfigurationBuilder configurationBuilder = new ConfigurationBuilder();
// The in-memory default is added first so that a --url switch added afterwards overrides it,
// because later providers win on duplicate keys.
configurationBuilder.AddInMemoryCollection(
    new Dictionary<string, string?> {
        ["BaseUri"] = "https://agent-service.example"
    });
// Maps short and long switches onto configuration keys, where colon-separated keys bind into
// nested settings; for example, --name X sets RegistrationConfig.AgentName to X.
configurationBuilder.AddCommandLine(args, 
    new Dictionary<string, string>
    {
        ["-a"] = "AgencyId",
        ["--AgencyId"] = "AgencyId",

        ["-n"] = "RegistrationConfig:AgentName",
        ["--name"] = "RegistrationConfig:AgentName",

        ["-t"] = "RegistrationConfig:AgentType",
        ["--type"] = "RegistrationConfig:AgentType",

        ["-s"] = "CertificateCommonName",
        ["--certificateCommonName"] = "CertificateCommonName",

        ["-o"] = "OnPrem",
        ["--OnPrem"] = "OnPrem",

        ["-imt"] = "IdentityManagerType",
        ["--identityManagerType"] = "IdentityManagerType",

        ["--url"] = "BaseUri",
        ["--debug"] = "IsDebug",

        ["-r"] = "RevokeConfig:AgentId",
        ["--revoke"] = "RevokeConfig:AgentId",
        ["-ct"] = "CsrTemplate",
        ["--csrTemplate"] = "CsrTemplate",

        ["--importCertificateMode"] =
            "RegistrationConfig:ImportCertificateMode",

        ["--importCertificateCommonName"] =
            "RegistrationConfig:ImportCertificateCommonName",

        ["-c"] =
            "RegistrationConfig:Code",
        ["--code"] =
            "RegistrationConfig:Code",

        ["-p"] =
            "RegistrationConfig:InstallationPackagePath",
        ["--installationPackagePath"] =
            "RegistrationConfig:InstallationPackagePath"
    });

// The raw arguments are checked before binding, so invalid input throws a ValidationException here
// and never reaches Get.
await new CommandLineArgsValidator().ValidateAndThrowAsync(args);

Configuration configuration = configurationBuilder.Build().Get<Configuration>();

ServiceCollection serviceCollection = new();

// OnPrem takes precedence: when it is true, VmelOnPrem is used whatever IdentityManagerType holds,
// and any value not matched below falls through to the cloud registration.
switch (configuration.OnPrem
    ? IdentityManagerType.VmelOnPrem
    : configuration.IdentityManagerType)
{
    case IdentityManagerType.VmelOnPrem:
        serviceCollection.AddElOnPrem(configuration);
        break;
    case IdentityManagerType.Vmex:
        serviceCollection.AddVmex(configuration);
        break;
    case IdentityManagerType.VmelCloud:
    default:
        await serviceCollection.AddElCloud(configuration);
        break;
}

await new ConfigurationValidator().ValidateAndThrowAsync(configuration);

if (configuration.IsDebug)
{
    serviceCollection.AddLogging(static builder =>
    {
        builder.AddConsole();
        builder.SetMinimumLevel(LogLevel.Information);
    });
}

// The await using statement disposes the provider and the disposable services it created when the
// program finishes.
await using ServiceProvider serviceProvider = serviceCollection.BuildServiceProvider();

IAgent agent = serviceProvider.GetRequiredService<IAgent>();

if (configuration.RevokeConfig.IsRevoke)
{
    (AgentRegistrationStatus status, _) = await agent.RevokeAgent(configuration.RevokeConfig.AgentId);
    
    Console.WriteLine(status);
}
else
{
    NewAgentDto newAgentDto = new()
    {
        AgentType = configuration.RegistrationConfig.AgentType,
        FriendlyName = configuration.RegistrationConfig.AgentName,
        MachineName = GetMachineName(),
        Code = configuration.RegistrationConfig.Code,
        ImportCertificateMode = configuration.RegistrationConfig.ImportCertificateMode,
        CertificateDetails = configuration.GetCertificateDetails(),
        IdentityManagerType = configuration.IdentityManagerType
    };

    (AgentRegistrationStatus status, Guid agentId, CertificateData? certificateData) = await agent.RegisterAgent(newAgentDto);
    
    Console.WriteLine(status);
    
    Console.WriteLine(agentId);
    
    // Certificate details are printed only when an import was requested or for Vmex; if
    // certificateData is null, the interpolated values print as empty.
    if (newAgentDto.ImportCertificateMode != ImportCertificateMode.Disabled ||
        newAgentDto.IdentityManagerType == IdentityManagerType.Vmex)
    {
        Console.WriteLine($"Thumbprint: {certificateData?.Thumbprint}");
        Console.WriteLine($"SerialNumber: {certificateData?.SerialNumber}");
    }
}



// Builds a device identifier from the machine GUID and the Windows device id, and these components
// are added only when running on Windows.
static string GetMachineName() => new DeviceIdBuilder()
    .OnWindows(static windows =>
        windows.AddMachineGuid().AddWindowsDeviceId())
    .ToString();
