/*
 * Flags for the System and Domain realms; setting both bits gives 3.
 */
using System;

namespace Velletec.MetaService.Client.Sources.Models
{
    [Flags]
    internal enum ValueRealm
    {
        System = 1,
        Domain = 2
    }
}
