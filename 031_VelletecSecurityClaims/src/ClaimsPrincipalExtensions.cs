/*
 * Provides the same first-claim lookups for a principal, whose FindFirst searches across all of
 * its identities. Every entry point goes through TryFindFirst, so a null principal throws
 * ArgumentNullException.
 */
using System;
using System.Security.Claims;

namespace Velletec.Security.Claims
{
	public static class ClaimsPrincipalExtensions
	{
		public static string FindFirstValue(this ClaimsPrincipal principal, string claimType, string defaultClaimValue = null)
		{
			string claimValue;
			// defaultClaimValue is returned only when no claim of the type exists.
			return principal.TryFindFirstValue(claimType, out claimValue) ? claimValue : defaultClaimValue;
		}

		public static bool TryFindFirst(this ClaimsPrincipal principal, string claimType, out Claim claim)
		{
			if (principal == null)
			{
				throw new ArgumentNullException(nameof(principal));
			}

			claim = principal.FindFirst(claimType);

			return claim != null;
		}

		public static bool TryFindFirstValue(this ClaimsPrincipal principal, string claimType, out string claimValue)
		{
			Claim claim;

			if (principal.TryFindFirst(claimType, out claim))
			{
				claimValue = claim.Value;

				return true;
			}
			else
			{
				claimValue = null;

				return false;
			}
		}
	}
}
