using Microsoft.Extensions.Configuration;
using Velletec.MetaService.Client.Abstractions;
using IConfigurationManager = Velletec.MetaService.Client.Abstractions.IConfigurationManager;

namespace Velletec.MetaService.Client.Configuration
{
    /// <summary>
    /// Configuration source for the meta service provider. Any manager or provider left null here
    /// is resolved when the provider is initialized.
    /// </summary>
    public class MetaServiceConfigurationSource : Microsoft.Extensions.Configuration.IConfigurationSource
    {
        /// <summary>
        /// These keys are hidden by default and compared case-insensitively. Callers may add more
        /// keys or remove these.
        /// </summary>
        public ISet<string> ExcludeKeys { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ApplicationKey",
            "MetaServiceBasePath",
            "MetaServiceLocal",
            "MetaServiceUri"
        };

        /// <summary>
        /// While this set is empty, every top-level section is allowed.
        /// </summary>
        internal ISet<string> TopLevelWhiteListKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public ISet<string> ExcludePaths { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public IConfigurationManager? ConfigurationManager { get; set; }

        public IConfigurationManagerWatcher? ConfigurationManagerWatcher { get; set; }

        public IConfigurationDomainIdProvider? DomainIdProvider { get; set; }

        /// <summary>
        /// Adds a configuration key to explicitly allow. Call mutliple times to add more allowed configuration key.
        /// Only the allowed top level keys will be included with the <see cref="IConfigurationProvider"/> if there is <b>atleast one invocation on this method</b>.
        /// </summary>
        public void WithTopLevelKey(string key)
        {
            // Blank keys are ignored, so they cannot turn the allow list on.
            if (!string.IsNullOrWhiteSpace(key))
            {
                TopLevelWhiteListKeys.Add(key);
            }
        }

        /// <inheritdoc />
        public IConfigurationProvider Build(IConfigurationBuilder builder)
        {
            // Each Build call creates a separate provider that shares these sets by reference.
            return new MetaServiceConfigurationProvider(this);
        }
    }
}
