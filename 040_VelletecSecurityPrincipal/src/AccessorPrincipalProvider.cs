using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;
using Velletec.Security.Principal.Abstractions;

namespace Velletec.Security.Principal
{
    /// <summary>
    /// Gives the principal held by an <see cref="IPrincipalAccessor"/>; a null accessor holds nothing.
    /// </summary>
    public class AccessorPrincipalProvider : IPrincipalProvider
    {
        private readonly IPrincipalAccessor _principalAccessor;

        public AccessorPrincipalProvider(IPrincipalAccessor? principalAccessor = null)
        {
            _principalAccessor = principalAccessor ?? NullPrincipalAccessor.Instance;
        }

        public bool TryGet([MaybeNullWhen(false)] out ClaimsPrincipal principal)
        {
            principal = _principalAccessor.Principal!;
            return principal != null;
        }
    }
}
