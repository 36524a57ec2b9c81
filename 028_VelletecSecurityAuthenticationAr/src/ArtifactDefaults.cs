/*
 * Holds the authentication scheme name used for artifact authentication.
 */
namespace Velletec.Security.Authentication.Artifact.Client
{
	public static class ArtifactDefaults
	{
		public const string AuthenticationScheme = "Artifact";
	}
}
