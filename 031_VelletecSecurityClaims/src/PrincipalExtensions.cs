/*
 * Lets callers holding only an IPrincipal query claims. Each method forwards to ClaimsPrincipal
 * when the principal is one, and otherwise answers as if there were no claims, with an empty
 * sequence, null or false. A null principal fails the type test, so it gets the same empty answer
 * instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Security.Claims;

namespace Velletec.Security.Claims
{
	public static class PrincipalExtensions
	{
		public static IEnumerable<Claim> FindAll(this IPrincipal principal, Predicate<Claim> match)
		{
			if (principal is ClaimsPrincipal claimsPrincipal)
			{
				// This call resolves to the ClaimsPrincipal instance method, not back to this
				// extension, because instance methods take precedence over extension methods.
				return claimsPrincipal.FindAll(match);
			}
			else
			{
				return Enumerable.Empty<Claim>();
			}
		}

		public static IEnumerable<Claim> FindAll(this IPrincipal principal, string type)
		{
			if (principal is ClaimsPrincipal claimsPrincipal)
			{
				return claimsPrincipal.FindAll(type);
			}
			else
			{
				return Enumerable.Empty<Claim>();
			}
		}

		public static Claim FindFirst(this IPrincipal principal, Predicate<Claim> match)
		{
			if (principal is ClaimsPrincipal claimsPrincipal)
			{
				return claimsPrincipal.FindFirst(match);
			}
			else
			{
				return null;
			}
		}

		public static Claim FindFirst(this IPrincipal principal, string type)
		{
			if (principal is ClaimsPrincipal claimsPrincipal)
			{
				return claimsPrincipal.FindFirst(type);
			}
			else
			{
				return null;
			}
		}

		public static IEnumerable<Claim> GetClaims(this IPrincipal principal)
		{
			if (principal is ClaimsPrincipal claimsPrincipal)
			{
				return claimsPrincipal.Claims;
			}
			else
			{
				return Enumerable.Empty<Claim>();
			}
		}

		public static bool HasClaim(this IPrincipal principal, Predicate<Claim> match)
		{
			// && stops at the type test, so HasClaim is never called on a principal that is not a
			// ClaimsPrincipal.
			return (principal is ClaimsPrincipal claimsPrincipal) && claimsPrincipal.HasClaim(match);
		}

		public static bool HasClaim(this IPrincipal principal, string type, string value)
		{
			return (principal is ClaimsPrincipal claimsPrincipal) && claimsPrincipal.HasClaim(type, value);
		}
	}
}
