/*
 * A shared instance that answers every TryGet with false and a null principal.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;

namespace Velletec.Security.Principal.Abstractions
{
    /// <summary>
    /// A provider that never has a principal.
    /// </summary>
    public sealed class NullPrincipalProvider : IPrincipalProvider
    {
        public static NullPrincipalProvider Instance { get; } = new NullPrincipalProvider();

        private NullPrincipalProvider()
        {
        }

        public bool TryGet([MaybeNullWhen(false)] out ClaimsPrincipal principal)
        {
            // The null-forgiving operator only satisfies the non-nullable out type;
            // MaybeNullWhen(false) tells callers to expect null here.
            principal = null!;
            return false;
        }
    }
}
