/*
 * Wraps a function that narrows a sequence of claims, with factories that keep or remove claims by
 * predicate, by issuer or by type, plus a few prebuilt instances. Issuer and type lists are copied
 * into case-insensitive sets when a factory runs. Each filter applies a deferred Where over its
 * input, so results are computed as they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Velletec.Security.Claims
{
	public class ClaimsFilter
	{
		private readonly Func<IEnumerable<Claim>, IEnumerable<Claim>> _filterFunc;

		/// <summary>
		/// This list must stay declared above BasicFilter, because static initializers run in text
		/// order and BasicFilter reads it.
		/// </summary>
		private static readonly IReadOnlyList<string> BasicClaimTypes = new List<string>()
		{
			ClaimTypes.Actor,
			ClaimTypes.AuthenticationMethod,
			ClaimTypes.GivenName,
			ClaimTypes.Name,
			ClaimTypes.NameIdentifier,
			ClaimTypes.Surname,
			ClaimTypes.Upn,
			VelletecClaimTypes.DomainId,
			VelletecClaimTypes.IdentityKey,
			VelletecClaimTypes.IpSessionId,
			VelletecClaimTypes.LevelOfAssurance,
			VelletecClaimTypes.PersonId,
			VelletecClaimTypes.PersonName,
			VelletecClaimTypes.RemoteIpAddress,
			VelletecClaimTypes.RuntimeContext,
			VelletecClaimTypes.TssUserId,
		}.AsReadOnly();

		/// <summary>
		/// AllFilter removes every claim; NoFilter passes the input through unchanged.
		/// </summary>
		public static readonly ClaimsFilter AllFilter = new ClaimsFilter(_ => Enumerable.Empty<Claim>());
		public static readonly ClaimsFilter NoFilter = new ClaimsFilter(claims => claims);
		public static readonly ClaimsFilter BasicFilter = KeepClaimTypes(BasicClaimTypes.ToArray());
		public static readonly ClaimsFilter WelfareIdpFilter = KeepClaimIssuers("WelfareIDP");

		public ClaimsFilter(Func<IEnumerable<Claim>, IEnumerable<Claim>> filterFunc)
		{
			_filterFunc = filterFunc ?? throw new ArgumentNullException(nameof(filterFunc));
		}

		public IEnumerable<Claim> Filter(IEnumerable<Claim> claims)
		{
			// A null input is treated as an empty sequence, so the wrapped function never receives
			// null.
			return _filterFunc(claims ?? Enumerable.Empty<Claim>());
		}

		public static ClaimsFilter Keep(Func<Claim, bool> predicate)
		{
			// The predicate is checked here, so a null one fails at construction rather than on
			// first enumeration.
			if (predicate == null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}

			return new ClaimsFilter(claims => claims.Where(predicate));
		}

		public static ClaimsFilter KeepClaimIssuers(params string[] claimIssuers)
		{
			// A null array gives an empty set, so the filter keeps no claims. The set is a copy,
			// so later changes to the caller's array have no effect.
			var claimIssuersSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			claimIssuersSet.UnionWith(claimIssuers ?? Enumerable.Empty<string>());

			return new ClaimsFilter(
				claims => claims.Where(x => claimIssuersSet.Contains(x.Issuer)));
		}

		public static ClaimsFilter KeepClaimTypes(params string[] claimTypes)
		{
			var claimTypesSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			claimTypesSet.UnionWith(claimTypes ?? Enumerable.Empty<string>());

			return new ClaimsFilter(
				claims => claims.Where(x => claimTypesSet.Contains(x.Type)));
		}

		public static ClaimsFilter KeepBasicClaimTypesAnd(params string[] additionalClaimTypes)
		{
			var claimTypesSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			// Types that appear both in the basic list and in the extra list collapse into one
			// entry in the set.
			claimTypesSet.UnionWith(BasicClaimTypes);
			claimTypesSet.UnionWith(additionalClaimTypes ?? Enumerable.Empty<string>());

			return new ClaimsFilter(
				claims => claims.Where(x => claimTypesSet.Contains(x.Type)));
		}

		public static ClaimsFilter Remove(Func<Claim, bool> predicate)
		{
			if (predicate == null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}

			return new ClaimsFilter(claims => claims.Where(x => !predicate(x)));
		}

		public static ClaimsFilter RemoveClaimIssuers(params string[] claimIssuers)
		{
			var claimIssuersSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			// Here an empty or null list removes nothing, which is the opposite of
			// KeepClaimIssuers, where it keeps nothing.
			claimIssuersSet.UnionWith(claimIssuers ?? Enumerable.Empty<string>());

			return new ClaimsFilter(
				claims => claims.Where(x => !claimIssuersSet.Contains(x.Issuer)));
		}

		public static ClaimsFilter RemoveClaimTypes(params string[] claimTypes)
		{
			var claimTypesSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			claimTypesSet.UnionWith(claimTypes ?? Enumerable.Empty<string>());

			return new ClaimsFilter(
				claims => claims.Where(x => !claimTypesSet.Contains(x.Type)));
		}
	}
}
