/*
 * Three identity manager kinds, each serialised under its own member name.
 */
using System.Runtime.Serialization;

namespace PELRAVEL.EL.AgentRegistration.Cli.Configuration;

public enum IdentityManagerType
{
    [EnumMember(Value = "VmelCloud")] VmelCloud,
    [EnumMember(Value = "Vmex")] Vmex,
    [EnumMember(Value = "VmelOnPrem")] VmelOnPrem
}
