/*
 * Reads the installation package's JSON config through a source-generated serializer context. It
 * also builds an X.500 subject name from the config's CSR template and a caller-supplied common
 * name.
 */
using System.Text.Json;

namespace PELRAVEL.EL.AgentRegistration.Cli.InstallationPackage.Processors;

internal class ConfigFileProcessor
{
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        WriteIndented = true
    };

    private static readonly InstallationPackageJsonSerializerContext
        InstallationPackageJsonSerializerContext = new(SerializerOptions);

    internal async Task<ConfigFile> GetConfigurationFromStream(Stream stream)
    {
        // StreamReader disposes the passed stream when it finishes, so a caller cannot reuse that
        // stream afterwards.
        using var reader = new StreamReader(stream);
        var json = await reader.ReadToEndAsync();
        return JsonSerializer.Deserialize(json, InstallationPackageJsonSerializerContext.ConfigFile)!;
    }

    internal async Task<string> GetSubjectNameFromStream(Stream stream, string commonName)
    {
        var configFile = await GetConfigurationFromStream(stream);

        // The template is copied so the CN removal does not alter the loaded config. Any CN in the
        // template is dropped in favour of commonName.
        var subjectDictionary = new Dictionary<string, string>(configFile.CsrTemplate);
        if (subjectDictionary.ContainsKey("CN"))
            subjectDictionary.Remove("CN");
        var subject = string.Join(", ", subjectDictionary.Select(x => $"{x.Key}={x.Value}"));
        // CN always comes first, e.g. CN=agent1, O=Org, C=GB; an empty template gives CN alone.
        return subject.Length == 0 ? $"CN={commonName}" : $"CN={commonName}, {subject}";
    }
}
