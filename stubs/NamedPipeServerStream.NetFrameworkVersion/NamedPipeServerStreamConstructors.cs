// Stand-in for the NamedPipeServerStream.NetFrameworkVersion package, which no registry here
// serves: its one member the service calls, handing on to the framework's
// NamedPipeServerStreamAcl.Create (pipe security is Windows-only).
namespace System.IO.Pipes;

public static class NamedPipeServerStreamConstructors
{
    public static NamedPipeServerStream New(string pipeName, PipeDirection direction, int maxNumberOfServerInstances,
        PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize, PipeSecurity pipeSecurity,
        HandleInheritability inheritability = HandleInheritability.None, PipeAccessRights additionalAccessRights = 0) =>
        NamedPipeServerStreamAcl.Create(pipeName, direction, maxNumberOfServerInstances, transmissionMode, options, inBufferSize,
            outBufferSize, pipeSecurity, inheritability, additionalAccessRights);
}
