using System.Text.Json.Serialization;

namespace PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage;

[JsonSerializable(typeof(ConfigFile))]
internal partial class InstallationPackageJsonSerializerContext : JsonSerializerContext
{
}
