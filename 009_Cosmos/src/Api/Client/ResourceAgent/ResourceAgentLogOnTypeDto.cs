namespace Cosmos.Api.Client.ResourceAgent;

/// <summary>
/// TSS login types
/// </summary>
public enum ResourceAgentLogOnTypeDto
{
    /// <summary>
    /// Certificate
    /// </summary>
    Certificate,
    /// <summary>
    /// External
    /// </summary>
    External,
    /// <summary>
    /// Idp
    /// </summary>
    Idp,
    /// <summary>
    /// Token
    /// </summary>
    Token,
    /// <summary>
    /// Tss
    /// </summary>
    Tss
}
