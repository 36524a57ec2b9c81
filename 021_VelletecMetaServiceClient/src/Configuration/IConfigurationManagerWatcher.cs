/*
 * Disposable source of change tokens; the configuration provider reloads whenever one fires.
 */
using Microsoft.Extensions.Primitives;
using System;

namespace Velletec.MetaService.Client.Configuration
{
    public interface IConfigurationManagerWatcher : IDisposable
    {
        IChangeToken Watch();
    }
}
