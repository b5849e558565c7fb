/*
 * Package details: SasUri, FileName, CheckSum and a Version, each of them nullable.
 */
namespace PELRAVEL.EL.AgentManagement.Domain.Responses.Package;

public class AgentPackageResponse
{
    public string? SasUri { get; set; }
    public string? FileName { get; set; }
    public string? CheckSum { get; set; }
    public Version? Version { get; set; }
}
