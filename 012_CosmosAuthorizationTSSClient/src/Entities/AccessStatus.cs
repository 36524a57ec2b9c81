/*
 * Four independent flags, one for each way access can be disabled, and all of them start as false.
 */
namespace Cosmos.Authorization.TSS.Client.Entities;

public class AccessStatus
{
    public bool DisabledByAdmin { get; set; }

    public bool DisabledByDate { get; set; }

    public bool DisabledByTooManyLogonAttempts { get; set; }

    public bool DisabledByLastLogonTime { get; set; }
}
