using System;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;

namespace Velletec.Security.Authentication.Jwt;

/// <summary>
/// Contains <see cref="SecurityTokenDescriptor"/> extension methods.
/// </summary>
public static class SecurityTokenDescriptorExtensions
{
    /// <summary>
    /// Adds a claim to the descriptor's subject, creating the subject when there is none.
    /// </summary>
    /// <param name="descriptor">The token descriptor.</param>
    /// <param name="claim">The claim.</param>
    public static void AddClaim(this SecurityTokenDescriptor descriptor, Claim claim)
    {
        if (descriptor is null) throw new ArgumentNullException(nameof(descriptor));
        if (claim is null) throw new ArgumentNullException(nameof(claim));

        descriptor.Subject ??= new ClaimsIdentity();
        descriptor.Subject.AddClaim(claim);
    }
}
