/*
 * Base contract for a pending change, exposing the action it represents.
 */
using System;

namespace Velletec.MetaService.Client.Abstractions
{
    public interface IModifiedConfiguration
    {
        ModifiedConfigurationAction Action { get; }
    }
}
