/*
 * Supplies the identity key by reading a fixed identity-key claim from the current principal. The
 * principal is fetched through a delegate on every Get call, so the key follows whatever principal
 * is current at that moment. Get returns null when there is no principal or the claim is absent.
 */
using Velletec.Security.Authentication.Artifact.Client.Providers;
using Velletec.Security.Claims;
using Velletec.Security.Principal.Abstractions;
using System;
using System.Security.Claims;
using System.Security.Principal;

namespace Velletec.Security.Authentication.Artifact.Client.Providers
{
	public class PrincipalIdentityKeyProvider : IIdentityKeyProvider
	{
		private readonly Func<IPrincipal> _principalProvider;

		public PrincipalIdentityKeyProvider(Func<IPrincipal> principalProvider)
		{
			_principalProvider = principalProvider ?? throw new ArgumentNullException(nameof(principalProvider));
		}

		/// <summary>
		/// GetPrincipal runs before the chained constructor, so a null provider is rejected here.
		/// </summary>
		public PrincipalIdentityKeyProvider(IPrincipalProvider principalProvider)
			: this(GetPrincipal(principalProvider))
		{
		}

		public string? Get()
		{
			var principal = _principalProvider.Invoke();

			if (principal == null)
			{
				return null;
			}

			var claim = principal.FindFirst("http://schemas.zaltaria.net/2013/03/identity/claims/identitykey");

			if (claim == null)
			{
				return null;
			}

			return claim.Value;
		}

		private static Func<IPrincipal> GetPrincipal(IPrincipalProvider principalProvider)
		{
			if (principalProvider == null)
			{
				throw new ArgumentNullException(nameof(principalProvider));
			}

			// TryGet runs on each invocation, and whatever it leaves in its out value is returned.
			return () =>
			{
				principalProvider.TryGet(out ClaimsPrincipal principal);
				return principal;
			};
		}
	}
}
