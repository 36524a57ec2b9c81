/*
 * Compares two Claim objects by a chosen subset of their string fields, for use in sets,
 * dictionaries and LINQ operators such as Distinct. The ClaimFields flags fixed at construction
 * decide which of Type, Value, ValueType, Issuer and OriginalIssuer Equals compares and
 * GetHashCode mixes in. Both methods use the same string comparer, so claims that Equals treats as
 * equal get equal hash codes.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Velletec.Security.Claims
{
	public class ClaimEqualityComparer : IEqualityComparer<Claim>
	{
		/// <summary>
		/// These are shared ready-made instances. All of them compare case-insensitively, so a
		/// Value of "Admin" matches "admin".
		/// </summary>
		public static IEqualityComparer<Claim> AllFields { get; } = new ClaimEqualityComparer(ClaimFields.All);
		public static IEqualityComparer<Claim> TypeAndValue { get; } = new ClaimEqualityComparer(ClaimFields.Type | ClaimFields.Value);

		public static IEqualityComparer<Claim> TypeAndValueAndValueType { get; } =
			new ClaimEqualityComparer(ClaimFields.Type | ClaimFields.Value | ClaimFields.ValueType);

		public static IEqualityComparer<Claim> TypeAndValueAndValueTypeAndIssuer { get; } =
			new ClaimEqualityComparer(ClaimFields.Type | ClaimFields.Value | ClaimFields.ValueType | ClaimFields.Issuer);

		private readonly IEqualityComparer<string> _fieldComparer;
		private readonly ClaimFields _fields;

		public ClaimEqualityComparer(ClaimFields fields) : this(fields, StringComparer.OrdinalIgnoreCase)
		{
		}

		public ClaimEqualityComparer(ClaimFields fields, IEqualityComparer<string> fieldComparer)
		{
			_fields = fields;
			// A null comparer falls back to the same OrdinalIgnoreCase default that the
			// one-argument constructor uses.
			_fieldComparer = fieldComparer ?? StringComparer.OrdinalIgnoreCase;
		}

		public bool Equals(Claim x, Claim y)
		{
			if (x == null && y == null)
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}
			// With no fields selected, any two non-null claims are equal, and GetHashCode returns
			// 0 for every claim.
			if (_fields == ClaimFields.None)
			{
				return true;
			}
			if (_fields.HasFlag(ClaimFields.Type))
			{
				if (!_fieldComparer.Equals(x.Type, y.Type))
				{
					return false;
				}
			}
			if (_fields.HasFlag(ClaimFields.Value))
			{
				if (!_fieldComparer.Equals(x.Value, y.Value))
				{
					return false;
				}
			}
			if (_fields.HasFlag(ClaimFields.ValueType))
			{
				if (!_fieldComparer.Equals(x.ValueType, y.ValueType))
				{
					return false;
				}
			}
			if (_fields.HasFlag(ClaimFields.Issuer))
			{
				if (!_fieldComparer.Equals(x.Issuer, y.Issuer))
				{
					return false;
				}
			}
			if (_fields.HasFlag(ClaimFields.OriginalIssuer))
			{
				if (!_fieldComparer.Equals(x.OriginalIssuer, y.OriginalIssuer))
				{
					return false;
				}
			}
			return true;
		}

		public int GetHashCode(Claim obj)
		{
			// Unselected fields add 0, and ^ binds looser than *. With Type|Value the result is
			// ((hT*397 ^ hV)*397)*397*397, and overflow wraps in the default unchecked context.
			return ((((_fields.HasFlag(ClaimFields.Type) ? _fieldComparer.GetHashCode(obj.Type) : 0)
				* 397 ^ (_fields.HasFlag(ClaimFields.Value) ? _fieldComparer.GetHashCode(obj.Value) : 0))
				* 397 ^ (_fields.HasFlag(ClaimFields.ValueType) ? _fieldComparer.GetHashCode(obj.ValueType) : 0))
				* 397 ^ (_fields.HasFlag(ClaimFields.Issuer) ? _fieldComparer.GetHashCode(obj.Issuer) : 0))
				* 397 ^ (_fields.HasFlag(ClaimFields.OriginalIssuer) ? _fieldComparer.GetHashCode(obj.OriginalIssuer) : 0);
		}
	}
}
