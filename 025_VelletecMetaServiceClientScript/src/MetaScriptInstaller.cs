/*
 * Applies one parsed script to configuration storage, using writers obtained from an
 * IConfigurationManager. Meta key changes and system values go through a single system writer,
 * keys first and then values, and are flushed together. Each domain in the parse result then gets
 * its own writer; its values are queued and flushed, and its flush result is recorded under the
 * domain name. The overall success flag is the AND of every flush, so one failed flush makes it
 * false without stopping the remaining domains. Each writer is disposed after its flush.
 */
using System;
using System.Threading.Tasks;

using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Script
{
    public sealed class MetaScriptInstaller
    {
        private readonly ScriptParseResult _metaScriptResult;

        public MetaScriptInstaller(ScriptParseResult metaScriptResult)
        {
            _metaScriptResult = metaScriptResult ?? throw new ArgumentNullException(nameof(metaScriptResult));
        }

        /// <summary>
        /// Exceptions thrown by the manager or a writer propagate and end the installation; only a
        /// flush that reports failure is folded into the returned result.
        /// </summary>
        public async Task<ScriptInstallerResult> WriteTo(IConfigurationManager configurationManager)
        {
            bool success = true;

            IConfigurationWriter writer = await configurationManager.GetSystemWriterAsync().ConfigureAwait(false);
            // Declared outside the await-using block so the system flush result outlives the
            // disposal of its writer.
            IConfigurationWriteResult systemResult;
            await using (writer.ConfigureAwait(false))
            {
                foreach (var configurationKey in _metaScriptResult.KeyConfigurations)
                {
                    // Key actions other than Add and Remove fall through the switch and are
                    // skipped.
                    switch (configurationKey.Action)
                    {
                        case KeyAction.Add:
                            writer.AddKey(configurationKey.Key, configurationKey.Type, configurationKey.Binding, configurationKey.HasCulture, configurationKey.ValueRealm);
                            break;

                        case KeyAction.Remove:
                            writer.RemoveKey(configurationKey.Key);
                            break;
                    }
                }

                foreach (var configurationItem in _metaScriptResult.SystemItemConfigurations)
                {
                    switch (configurationItem.Action)
                    {
                        case ItemAction.AddValue:
                            // AddValue passes true and AddValueOnce passes false as the fourth
                            // argument; the parser produces AddValue for the Add…Value verbs and
                            // AddValueOnce for the Add…ValueOnce verbs.
                            writer.AddValue(configurationItem.Visibility, configurationItem.Key, configurationItem.Value, true, configurationItem.Culture);
                            break;

                        case ItemAction.AddValueOnce:
                            writer.AddValue(configurationItem.Visibility, configurationItem.Key, configurationItem.Value, false, configurationItem.Culture);
                            break;

                        case ItemAction.RemoveValue:
                            writer.RemoveValue(configurationItem.Key, configurationItem.Culture);
                            break;
                    }
                }

                (bool actionSuccess, systemResult) = await writer.TryFlushAsync().ConfigureAwait(false);
                success &= actionSuccess;
            }

            var domainResults = new System.Collections.Generic.Dictionary<string, IConfigurationWriteResult>();
            // Domains are visited in the dictionary's enumeration order, each with a fresh writer
            // from GetWriterAsync; the writer variable is reused only after the system writer has
            // been disposed.
            foreach (string domain in _metaScriptResult.DomainItemConfigurations.Keys)
            {
                writer = await configurationManager.GetWriterAsync(domain).ConfigureAwait(false);
                await using (writer.ConfigureAwait(false))
                {
                    foreach (var configurationItem in _metaScriptResult.DomainItemConfigurations[domain])
                    {
                        switch (configurationItem.Action)
                        {
                            case ItemAction.AddValue:
                                writer.AddValue(configurationItem.Visibility, configurationItem.Key, configurationItem.Value, true, configurationItem.Culture);
                                break;

                            case ItemAction.AddValueOnce:
                                writer.AddValue(configurationItem.Visibility, configurationItem.Key, configurationItem.Value, false, configurationItem.Culture);
                                break;

                            case ItemAction.RemoveValue:
                                writer.RemoveValue(configurationItem.Key, configurationItem.Culture);
                                break;
                        }
                    }

                    (bool actionSuccess, IConfigurationWriteResult domainResult) = await writer.TryFlushAsync().ConfigureAwait(false);
                    success &= actionSuccess;

                    // Keys come from the dictionary being enumerated, so Add never meets a
                    // duplicate domain here.
                    domainResults.Add(domain, domainResult);
                }
            }

            return new ScriptInstallerResult(success, systemResult, domainResults);
        }
    }
}
