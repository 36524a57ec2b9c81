using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;

namespace Velletec.Security.Principal.Abstractions
{
    /// <summary>
    /// Gives the current principal, if there is one.
    /// </summary>
    public interface IPrincipalProvider
    {
        /// <summary>
        /// Gets the current principal; false (and null) when there is none.
        /// </summary>
        bool TryGet([MaybeNullWhen(false)] out ClaimsPrincipal principal);
    }
}
