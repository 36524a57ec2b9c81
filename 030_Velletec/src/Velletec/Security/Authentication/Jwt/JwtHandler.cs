/*
 * Outgoing HTTP requests pass through this handler, which puts a token from the injected creator
 * in the Authorization header and then forwards the request to the inner handler.
 */
namespace Velletec.Security.Authentication.Jwt
{
    public class JwtHandler  : System.Net.Http.DelegatingHandler
    {
        private readonly IJwtCreator _jwtCreator;
        private readonly JwtHandlerOptions _options;

        public JwtHandler(IJwtCreator jwtCreator,
        JwtHandlerOptions options = null)
        {
            _jwtCreator = jwtCreator ?? throw new System.ArgumentNullException(nameof(jwtCreator));
            // With no options given, defaults are used, so _options is never null in SendAsync.
            _options = options ?? new JwtHandlerOptions();
        }

        protected override async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage>
        SendAsync(System.Net.Http.HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // A new token is made if the options force it, if the request has no header, or if the
            // header uses another scheme.
            if (_options.OverrideCurrent 
            || request.Headers.Authorization is null 
            || !EqualsIgnoreCase(request.Headers.Authorization.Scheme, _options.AuthenticationScheme))
            {
                // No token is cached here: every matching request awaits the creator again.
                var value = await _jwtCreator.CreateAsync();

                // This assignment replaces any header that was already set.
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(_options.AuthenticationScheme, value);
            }

            return await base.SendAsync(request, cancellationToken);
        }

        private static bool EqualsIgnoreCase(string a, string b)
        {
            // The match ignores case, so "bearer" counts as "Bearer".
            return string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
