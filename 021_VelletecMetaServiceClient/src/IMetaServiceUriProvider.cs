/*
 * Supplies a single Uri through a parameterless Get call.
 */
using System;

namespace Velletec.MetaService.Client
{
    public interface IMetaServiceUriProvider
    {
        Uri Get();
    }
}
