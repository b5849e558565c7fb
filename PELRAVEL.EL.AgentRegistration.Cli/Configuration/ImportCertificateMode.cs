/*
 * Two certificate import modes, each serialised under its own member name.
 */
using System.Runtime.Serialization;

namespace PELRAVEL.EL.AgentRegistration.Cli.Configuration;

public enum ImportCertificateMode
{
    [EnumMember(Value = "Disabled")] Disabled,
    [EnumMember(Value = "WindowsStore")] WindowsStore
}
