/*
 * Keeps the current configuration domain in a static AsyncLocal, so a value set in one async flow
 * reaches the tasks it starts.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client;

internal class ConfigurationDomainAccessor : IConfigurationDomainAccessor
{
    private static readonly AsyncLocal<DomainHolder?> CurrentDomain = new();

    public IConfigurationDomain? Domain
    {
        get => CurrentDomain.Value?.Domain;
        set
        {
            // Emptying the old holder in place makes the domain null for every flow that still
            // shares that holder; assigning null leaves that emptied holder set.
            var holder = CurrentDomain.Value;
            if (holder != null)
                holder.Domain = null;

            if (value != null)
            {
                CurrentDomain.Value = new DomainHolder { Domain = value };
            }
        }
    }

    private class DomainHolder
    {
        public IConfigurationDomain? Domain;
    }
}
