/*
 * Server link state in ProcessStatus; an unset Server field defaults to Offline.
 */
namespace Common.Contracts
{
    public enum ServerState
    {
        Offline,
        Connected,
        Unknown,
    }
}
