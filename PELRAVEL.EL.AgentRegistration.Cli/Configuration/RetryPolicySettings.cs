/*
 * Sets how often a transient HTTP failure is retried, by default 3.
 */
namespace PELRAVEL.EL.AgentRegistration.Cli.Configuration;

public class RetryPolicySettings
{
    public int HttpRetryCount { get; set; } = 3;
}
