/*
 * Keeps a fixed list of principal providers and asks them in order, so an earlier provider wins
 * over a later one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;
using Velletec.Security.Principal.Abstractions;

namespace Velletec.Security.Principal
{
    /// <summary>
    /// Asks the providers in order and gives the first principal found.
    /// </summary>
    public class MultiplePrincipalProvider : IPrincipalProvider
    {
        private readonly IReadOnlyList<IPrincipalProvider> _principalProviders;

        public MultiplePrincipalProvider(IEnumerable<IPrincipalProvider?> principalProviders)
        {
            // OfType drops null entries, so a null provider is skipped instead of failing during
            // lookup; an empty list makes every TryGet return false.
            _principalProviders = (principalProviders ?? throw new ArgumentNullException(nameof(principalProviders)))
                .OfType<IPrincipalProvider>()
                .ToList();
        }

        public bool TryGet([MaybeNullWhen(false)] out ClaimsPrincipal principal)
        {
            foreach (var principalProvider in _principalProviders)
            {
                // The extra null check skips a provider that returns true but gives a null
                // principal.
                if (principalProvider.TryGet(out principal) && principal != null)
                {
                    return true;
                }
            }

            principal = null!;
            return false;
        }
    }
}
