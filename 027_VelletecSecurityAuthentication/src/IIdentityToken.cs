/*
 * Exposes an identity key, read-only string properties and role names, from which principals and
 * claims are built.
 */
using System.Collections.Generic;

namespace Velletec.Security.Authentication
{
    public interface IIdentityToken
    {
        string IdentityKey { get; }

        IReadOnlyDictionary<string, string> Properties { get; }

        IReadOnlyList<string> Roles { get; }
    }
}
