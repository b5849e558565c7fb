/*
 * Kind of work reported in ProcessStatus, from Idle to SeamlessUpgrade.
 */
namespace Common.Contracts
{
    public enum ProcessType
    {
        Idle,
        Upload,
        Download,
        SeamlessUpgrade
    }
}
