/*
 * Contract for supplying the identity key string to use for artifacts.
 */
namespace Velletec.Security.Authentication.Artifact.Client.Providers
{
	public interface IIdentityKeyProvider
	{
		string Get();
	}
}
