using System;
using System.Threading.Tasks;

namespace Velletec.MetaService.Client.Http.Options
{
    /// <summary>
    /// Provides delegates that can be utilized by callers to modify how the
    /// middleware behaves.
    /// </summary>
    public class ConfigurationDomainEvents
    {
        /// <summary>
        /// Invoked when <see cref="ConfigurationDomainOptions.RequiresDomain"/> is
        /// <c>true</c> and the current instance of <see cref="HttpContext"/> is
        /// missing a request domain.
        /// </summary>
        public Func<ConfigurationDomainContext, Task> OnConfigurationDomainMissing { get; set; } = _ => Task.CompletedTask;

        /// <summary>
        /// Invoked when a <see cref="HttpContext"/> has an invalid request domain.
        /// </summary>
        public Func<ConfigurationDomainContext, Task> OnInvalidConfigurationDomain { get; set; } = _ => Task.CompletedTask;

        /// <summary>
        /// Invoked when <see cref="ConfigurationDomainOptions.RequiresDomain"/> is
        /// <c>true</c> and the current instance of <see cref="HttpContext"/> is
        /// missing a request domain.
        /// </summary>
        /// <param name="context">
        /// An instance of <see cref="ConfigurationDomainContext"/>.
        /// </param>
        public virtual Task ConfigurationDomainMissing(ConfigurationDomainContext context)
            => OnConfigurationDomainMissing(context);

        /// <summary>
        /// Invoked when a <see cref="HttpContext"/> has an invalid request domain.
        /// </summary>
        /// <param name="context">
        /// An instance of <see cref="ConfigurationDomainContext"/>.
        /// </param>
        public virtual Task InvalidConfigurationDomain(ConfigurationDomainContext context)
            => OnInvalidConfigurationDomain(context);
    }
}
