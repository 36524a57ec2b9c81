/*
 * Contract for supplying the identity provider address asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Artifact.Client.Providers
{
	public interface IIdentityProviderUriProvider
	{
		Task<Uri> GetAsync();
	}
}
