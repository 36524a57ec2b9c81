/*
 * Holds the named HttpClient key used internally by the artifact client.
 */
namespace Velletec.Security.Authentication.Artifact.Client
{
	internal static class Constants
	{
		public static class HttpClientNames
		{
			public const string ArtifactClient = "Velletec.Security.Authentication.Artifact.Client";
		}
	}
}
