/*
 * Holds an ordered list of claim actions, lets callers drop every action for a claim type (matched
 * by ordinal case-insensitive comparison), and runs the remaining actions against an identity in
 * list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Velletec.Security.Authentication.Claims;
public class ClaimActionCollection : List<IClaimAction>
{
    public ClaimActionCollection()
    {
    }

    public ClaimActionCollection(IEnumerable<IClaimAction> claimActions) : base(claimActions)
    {
    }

    public void Remove(string claimType)
    {
        // The matches are copied with ToList first, because removing items while enumerating the
        // list itself would throw.
        this.Where(x => EqualsIgnoreCase(claimType, x.ClaimType)).ToList().ForEach(x => { base.Remove(x); });
    }

    public void Run(ClaimsIdentity identity,  IIdentityToken token, string issuer)
    {
        // Each action gets the same identity, token and issuer, one after another in insertion
        // order.
        foreach (IClaimAction action in this)
        {
            action.Run(identity, token, issuer);
        }
    }

    private static bool EqualsIgnoreCase(string a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
