/*
 * UI process states; a default-initialised value reads as Running.
 */
namespace Common.Enums
{
    public enum UiStates
    {
        Running,
        Shutdown,
        StartPending,
    }
}
