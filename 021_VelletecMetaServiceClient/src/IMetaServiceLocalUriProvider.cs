/*
 * Returns one Uri from a parameterless Get method.
 */
using System;
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client
{
    public interface IMetaServiceLocalUriProvider
    {
        Uri Get();
    }
}
