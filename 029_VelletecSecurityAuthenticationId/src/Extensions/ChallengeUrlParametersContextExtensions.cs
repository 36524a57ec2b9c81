using Velletec.Security.Authentication.IdpWeb.Events;

namespace Velletec.Security.Authentication.IdpWeb.Extensions
{
    internal static class ChallengeUrlParametersContextExtensions
    {
        /// <summary>
        /// Precedence runs from challenge properties to the query string, then the cookie, then
        /// the options value. The first non-empty value wins, so an empty property does not hide a
        /// cookie value.
        /// </summary>
        public static string? GetValue(
            this ChallengeUrlParametersContext context,
            string parametersName,
            string cookieName,
            Func<IdpWebOptions, string?>? getOptionsValue = null)
        {
#pragma warning disable IDE0016 // Use 'throw' expression
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
#pragma warning restore IDE0016 // Use 'throw' expression

            // Each candidate is passed on its own, so an empty value early in the list does not
            // hide the later ones.
            return FirstWithValue(
                context.Properties.GetParameter<string>(parametersName),
                context.Request.Query[parametersName].FirstOrDefault(),
                context.Request.Cookies[cookieName],
                getOptionsValue?.Invoke(context.Options));
        }

        private static string? FirstWithValue(params string?[]? strings)
        {
            if (strings == null)
            {
                return null;
            }

            // Empty strings count as missing, so an empty candidate gives null.
            return strings.FirstOrDefault(s => !string.IsNullOrEmpty(s));
        }
    }
}
