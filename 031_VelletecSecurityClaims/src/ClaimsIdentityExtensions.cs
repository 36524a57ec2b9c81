/*
 * Finds the first claim of a type on one identity. Every entry point goes through TryFindFirst, so
 * a null identity always throws ArgumentNullException.
 */
using System;
using System.Security.Claims;

namespace Velletec.Security.Claims
{
	public static class ClaimsIdentityExtensions
	{
		public static string FindFirstValue(this ClaimsIdentity identity, string claimType, string defaultClaimValue = null)
		{
			string claimValue;
			// The default applies only when no claim matches; a matching claim with an empty value
			// returns the empty string.
			return identity.TryFindFirstValue(claimType, out claimValue) ? claimValue : defaultClaimValue;
		}

		public static bool TryFindFirst(this ClaimsIdentity identity, string claimType, out Claim claim)
		{
			if (identity == null)
			{
				throw new ArgumentNullException(nameof(identity));
			}

			claim = identity.FindFirst(claimType);

			return claim != null;
		}

		public static bool TryFindFirstValue(this ClaimsIdentity identity, string claimType, out string claimValue)
		{
			Claim claim;

			if (identity.TryFindFirst(claimType, out claim))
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
