/*
 * A flags enum of binding types whose distinct bits combine with bitwise OR; no member is zero.
 */
using System;

namespace Velletec.MetaService.Client.Sources.Models
{
    [Flags]
    internal enum MetaBindingType
    {
        Unknown = 1,
        Internal = 2,
        Trusted = 4,
        Domain = 8,
        Public = 16
    }
}
