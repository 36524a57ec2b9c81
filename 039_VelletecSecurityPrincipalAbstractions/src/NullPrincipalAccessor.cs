using System.Security.Claims;

namespace Velletec.Security.Principal.Abstractions
{
    /// <summary>
    /// An accessor that holds nothing: it always gives null and ignores what is set.
    /// </summary>
    public sealed class NullPrincipalAccessor : IPrincipalAccessor
    {
        public static NullPrincipalAccessor Instance { get; } = new NullPrincipalAccessor();

        private NullPrincipalAccessor()
        {
        }

        public ClaimsPrincipal? Principal
        {
            get => null;
            set { }
        }
    }
}
