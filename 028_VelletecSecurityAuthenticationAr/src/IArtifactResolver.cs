/*
 * Contract for exchanging an artifact string for its identity token asynchronously.
 */
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Artifact.Client
{
	public interface IArtifactResolver
	{
		Task<IIdentityToken> ResolveAsync(string artifact);
	}
}
