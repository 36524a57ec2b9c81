/*
 * Issuer names for claims. ClaimsFilter matches issuers case-insensitively, so letter case in
 * these values does not affect filtering.
 */
namespace Velletec.Security.Claims
{
	public static class VelletecClaimIssuers
	{
		public const string Gerica = "Gerica";
		public const string Procapita = "Procapita";
		public const string ProcapitaEc = "ProcapitaEC";
		public const string ProcapitaEdu = "ProcapitaEDU";
		public const string ProcapitaFc = "ProcapitaFC";
		public const string ProcapitaTss = "ProcapitaTss";
		public const string WelfareFi = "WelfareFI";
		public const string WelfareNo = "WelfareNO";
		public const string WelfareSe = "WelfareSE";
		/// <summary>
		/// This has the same text as the literal behind ClaimsFilter.WelfareIdpFilter.
		/// </summary>
		public const string WelfareIdp = "WelfareIDP";
		public const string WelfareMyMessages = "WelfareMyMessages";
		public const string WelfareTimeBook = "WelfareTimeBook";
	}
}
