/*
 * Contract for building an artifact creator bound to an identity key provider.
 */
using Velletec.Security.Authentication.Artifact.Client.Providers;

namespace Velletec.Security.Authentication.Artifact.Client
{
	public interface IArtifactCreatorFactory
	{
		IArtifactCreator Create(IIdentityKeyProvider identityKeyProvider);
	}
}
