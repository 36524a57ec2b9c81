using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace Velletec.Security.Authentication.IdpWeb.Events
{
    /// <summary>
    /// Context for the event that allows the user to customize
    /// set additional query parameters to the authentication URI.
    /// </summary>
    public class ChallengeUrlParametersContext : PropertiesContext<IdpWebOptions>
    {
        /// <summary>
        /// Creates a new context object.
        /// </summary>
        /// <param name="context">The HTTP request context</param>
        /// <param name="scheme"></param>
        /// <param name="options">The options for the authentication scheme</param>
        /// <param name="properties">Items local to the authentication session</param>
        public ChallengeUrlParametersContext(HttpContext context, AuthenticationScheme scheme, IdpWebOptions options, AuthenticationProperties properties)
            : base(context, scheme, options, properties)
        {
            // Keys are case-insensitive, so "IdpMethod" and "idpmethod" are the same parameter and
            // a later set replaces the earlier one.
            Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets or sets the dictionary used to store the authentication parameters.
        /// </summary>
        public IDictionary<string, string> Parameters { get; }

        /// <summary>
        /// The typed properties below are views over Parameters. Setting one to null removes its
        /// key, so that key is left out of the challenge URL.
        /// </summary>
        public string? Actor
        {
            get => GetString(IdpWebChallengeProperties.ActorKey);
            set => SetString(IdpWebChallengeProperties.ActorKey, value);
        }

        public string? DomainId
        {
            get => GetString(IdpWebChallengeProperties.MetaDomainKey);
            set => SetString(IdpWebChallengeProperties.MetaDomainKey, value);
        }

        public string? FederationProfile
        {
            // Key literal; changing it changes the query parameter name sent to the portal.
            get => GetString("federationprofile");
            set => SetString("federationprofile", value);
        }

        public string? Method
        {
            get => GetString("idpmethod");
            set => SetString("idpmethod", value);
        }

        /// <summary>
        /// Gives null for a key that is absent, instead of throwing.
        /// </summary>
        public string? GetString(string key)
        {
            if (!Parameters.TryGetValue(key, out var value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Null means "do not send". The key is removed rather than stored as null, which keeps
        /// null values out of the query string.
        /// </summary>
        public void SetString(string key, string? value)
        {
            if (value is not null)
            {
                Parameters[key] = value;
            }
            else
            {
                Parameters.Remove(key);
            }
        }
    }
}
