/*
 * Defaults shared by the antiforgery filter and middleware: the token cookie name and the path
 * prefixes exempt from validation.
 */
using System.Collections.Generic;

namespace WE.Flow.Html.Core.Optional.Antiforgery
{
    public class ValidateAntiforgeryOptions
    {
        public string CookieName { get; } = "LEGACY-TOKEN";
        public IList<string> Whitelist { get; } = new List<string>
        {
            "/api/v1/operational"
        };
    }
}
