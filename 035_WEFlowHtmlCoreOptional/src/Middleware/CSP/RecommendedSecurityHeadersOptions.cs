namespace WE.Flow.Html.Core.Optional.Middleware.CSP
{
    public class RecommendedSecurityHeadersOptions
    {
        /// <summary>
        /// Configuration key holding per-domain extra allowed URLs; empty means no tenant overrides
        /// are read.
        /// </summary>
        public string UrlWhitelistKey { get; set; } = "";

        /// <summary>
        /// When true, the content security policy is sent in report-only form and not enforced.
        /// </summary>
        public bool ReportOnly { get; set; } = false;

        public IList<CSPAllowedUrl> AllowedUrls { get; set; } = [];

        /// <summary>
        /// Unsafe eval can pose a security risk and is wide open for vulnerabilities
        /// Use this option sparingly and for trusted websites only!
        /// </summary>
        public bool AddScriptSrcUnsafeEval { get; set; } = false;

        public bool AddScriptSrcElemUnsafeInline { get; set; } = false;
    }
}
