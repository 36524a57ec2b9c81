/*
 * Combines two filters: And runs them in sequence, and Or merges their outputs without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Velletec.Security.Claims
{
	public static class ClaimsFilterExtensions
	{
		public static ClaimsFilter And(this ClaimsFilter firstFilter, ClaimsFilter secondFilter)
		{
			if (firstFilter == null)
			{
				throw new ArgumentNullException(nameof(firstFilter));
			}
			if (secondFilter == null)
			{
				throw new ArgumentNullException(nameof(secondFilter));
			}

			// For keep-style filters this gives their intersection.
			return new ClaimsFilter(claims => secondFilter.Filter(firstFilter.Filter(claims)));
		}

		public static ClaimsFilter Or(this ClaimsFilter firstFilter, ClaimsFilter secondFilter, EqualityComparer<Claim> comparer = null)
		{
			if (firstFilter == null)
			{
				throw new ArgumentNullException(nameof(firstFilter));
			}
			if (secondFilter == null)
			{
				throw new ArgumentNullException(nameof(secondFilter));
			}

			return new ClaimsFilter(claims =>
			{
				// The input is copied once when Filter runs, so both filters read the same
				// snapshot. Union keeps the first filter's order and drops duplicates, using the
				// default comparer if none is given.
				claims = claims.ToList();

				return firstFilter.Filter(claims).Union(secondFilter.Filter(claims), comparer);
			});
		}
	}
}
