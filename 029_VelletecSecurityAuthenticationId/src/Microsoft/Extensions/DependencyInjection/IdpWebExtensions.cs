using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Velletec.Security.Authentication;
using Velletec.Security.Authentication.IdpWeb;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Contains extension methods to <see cref="IServiceCollection"/> for configuring Idp Web.
    /// </summary>
    public static class IdpWebExtensions
    {
        /// <summary>
        /// Adds <see cref="IdpWebHandler"/> and <see cref="IdpWebOptions"/> services with the "IdpWeb" authentication scheme.
        /// Returns the authentication builder for further fluent <see cref="AuthenticationBuilder"/> configuration calls.
        /// </summary>
        public static AuthenticationBuilder AddIdpWeb(
            this AuthenticationBuilder builder)
        {
            // Uses "IdpWeb" as the scheme name, which is also the display name, with no extra
            // option configuration.
            return builder.AddIdpWeb("IdpWeb", _ => { });
        }

        /// <summary>
        /// Adds <see cref="IdpWebHandler"/> and <see cref="IdpWebOptions"/> services with the "IdpWeb" authentication scheme
        /// and <paramref name="configureOptions"/> to configure options.
        /// Returns the authentication builder for further fluent <see cref="AuthenticationBuilder"/> configuration calls.
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="configureOptions">Action to configure <see cref="IdpWebOptions"/>.</param>
        public static AuthenticationBuilder AddIdpWeb(
            this AuthenticationBuilder builder,
            Action<IdpWebOptions> configureOptions)
        {
            // Binds to the "IdpWeb" scheme name so callers only supply option configuration.
            return builder.AddIdpWeb("IdpWeb", configureOptions);
        }

        /// <summary>
        /// Adds <see cref="IdpWebHandler"/> services and IdpWebOptions configured with the given authenticationScheme.
        /// </summary>
        public static AuthenticationBuilder AddIdpWeb(
            this AuthenticationBuilder builder,
            string authenticationScheme,
            Action<IdpWebOptions> configureOptions)
        {
            // Uses "IdpWeb" as the display name whatever the scheme name is.
            return builder.AddIdpWeb(authenticationScheme, "IdpWeb", configureOptions);
        }

        /// <summary>
        /// Adds <see cref="IdpWebHandler"/> services and IdpWebOptions configured with the given authenticationScheme
        /// and given displayName.
        /// </summary>
        public static AuthenticationBuilder AddIdpWeb(
            this AuthenticationBuilder builder,
            string authenticationScheme,
            string displayName,
            Action<IdpWebOptions> configureOptions)
        {
            // Registers the shared artifact resolver and principal creator, which the
            // post-configure step falls back to when no factories are set.
            builder.Services.AddArtifactResolver();
            builder.Services.AddPrincipalCreator();

            // TryAddEnumerable keeps one post-configure registration even when several schemes are
            // added, and it still runs once for each named scheme.
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<IdpWebOptions>, IdpWebPostConfigureOptions>());

            // AddRemoteScheme supplies the callback path handling and correlation cookie support
            // that the handler relies on.
            return builder.AddRemoteScheme<IdpWebOptions, IdpWebHandler>(authenticationScheme, displayName, configureOptions);
        }
    }
}
