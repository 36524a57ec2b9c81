/*
 * Names of the anti-forgery cookie and header, and the message for failed validation.
 */
namespace WE.Flow.Html.Contracts.Antiforgery
{
    public static class AntiforgeryConstants
    {
        public const string COOKIE_NAME = "LEGACY-TOKEN";
        public const string HEADER_NAME = "X-LEGACY-TOKEN";
        public const string ERROR_MESSAGE = "XSRF validation failed";
    }
}
