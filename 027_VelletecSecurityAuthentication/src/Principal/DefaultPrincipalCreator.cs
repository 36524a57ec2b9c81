/*
 * A principal creator that asks the parameters' ClaimsProviderFactory for a provider on each call,
 * passing in the injected service provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Velletec.Security.Authentication.Claims;

namespace Velletec.Security.Authentication.Principal
{
    public class DefaultPrincipalCreator : AbstractPrincipalCreator
    {
        private readonly IServiceProvider _serviceProvider;

        public DefaultPrincipalCreator(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        protected override Task<IEnumerable<Claim>> GetClaimsAsync(IIdentityToken token, CreatePrincipalParameters parameters, string issuer)
        {
            // A null factory, a null provider or a null task all yield an empty claim set, and the
            // identity then holds only what the claim actions add.
            return parameters.ClaimsProviderFactory?.Invoke(_serviceProvider)?.GetAsync(token, issuer) ?? Task.FromResult(Enumerable.Empty<Claim>());
        }
    }
}
