/*
 * Bit flags that select claim fields for ClaimEqualityComparer; All combines the five to 31.
 */
using System;

namespace Velletec.Security.Claims
{
	[Flags]
	public enum ClaimFields
	{
		None = 0,
		Type = 1,
		Value = 2,
		ValueType = 4,
		Issuer = 8,
		OriginalIssuer = 16,
		All = Type | Value | ValueType | Issuer | OriginalIssuer
	}
}
