using System.Security.Claims;

namespace Velletec.Security.Principal.Abstractions
{
    /// <summary>
    /// Holds a principal that code can set for the current flow of execution.
    /// </summary>
    public interface IPrincipalAccessor
    {
        ClaimsPrincipal? Principal { get; set; }
    }
}
