/*
 * String identifiers for five kinds of security actor, each prefixed with Actor_.
 */
namespace Velletec.Security.Claims
{
	public static class SecurityActors
	{
		public const string Client = "Actor_Client";
		public const string Professional = "Actor_Professional";
		public const string Relative = "Actor_Relative";
		public const string Operational = "Actor_Operational";
		public const string Anonymous = "Actor_Anonymous";
	}
}
