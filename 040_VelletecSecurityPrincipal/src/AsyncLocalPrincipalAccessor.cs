using System.Security.Claims;
using System.Threading;
using Velletec.Security.Principal.Abstractions;

namespace Velletec.Security.Principal
{
    /// <summary>
    /// Holds the principal for the current asynchronous flow, so a principal set in one call chain
    /// is not seen by another.
    /// </summary>
    public class AsyncLocalPrincipalAccessor : IPrincipalAccessor
    {
        private static readonly AsyncLocal<ClaimsPrincipal?> Current = new AsyncLocal<ClaimsPrincipal?>();

        public ClaimsPrincipal? Principal
        {
            get => Current.Value;
            set => Current.Value = value;
        }
    }
}
