/*
 * Contract for creating identities from key/value properties, checking them by key, and removing
 * them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Artifact.Client
{
	public interface IIdentityManager
	{
		Task<string> CreateIdentityAsync(IEnumerable<KeyValuePair<string, string?>> properties);
		Task<bool> ExistsIdentityAsync(string identityKey);
		Task RemoveIdentityAsync(string identityKey);
	}
}
