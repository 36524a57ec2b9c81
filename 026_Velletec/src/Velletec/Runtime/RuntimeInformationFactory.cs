/*
 * Picks the inner IRuntimeInformation inside the base-constructor call. With unit testing enabled,
 * the configured contexts are used; otherwise DeployRoles is parsed from configuration.
 */
using Microsoft.Extensions.Configuration;
using Velletec.Runtime.Abstractions;
using Velletec.Runtime.Options;

namespace Velletec.Runtime
{
    internal class RuntimeInformationFactory : RuntimeInformationDecorator
    {
        public RuntimeInformationFactory(IConfiguration configuration, IUnitTestingOptions unitTestingOptions)
          : base(Create(configuration, unitTestingOptions))
        {
        }

        private static IRuntimeInformation Create(IConfiguration configuration, IUnitTestingOptions unitTestingOptions)
        {
            // A null options object counts as disabled.
            if (unitTestingOptions?.Enabled is true)
            {
                return new RuntimeInformation(unitTestingOptions.RuntimeContexts);
            }

            return new RuntimeInformation(configuration);
        }
    }
}
