using Velletec.MetaService.Client.Abstractions;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Velletec.Security.Authentication.Artifact.Client.Providers
{
    /// <summary>
    /// Provides the Uri of the Identity Provider.
    /// </summary>
    public class IdentityProviderUriProvider: IIdentityProviderUriProvider
    {
        private readonly AsyncLazy<Uri> _baseAddress;
        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProviderUriProvider"/> class.
        /// </summary>
        /// <param name="configurationManager">
        /// The configuration manager to get Uri configured for the application. 
        /// The configuration name is Common.Web.IDP.IdentityProviderUri.
        /// </param>
        public IdentityProviderUriProvider(IConfigurationManager configurationManager)
        {
            if (configurationManager == null) throw new ArgumentNullException(nameof(configurationManager));

            // The configuration is read on first use, not at construction. If the read fails, the
            // next call tries again because of AsyncLazy.
            _baseAddress = new AsyncLazy<Uri>(() => GetBaseAddressAsync(configurationManager));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProviderUriProvider"/> class.
        /// </summary>
        /// <param name="uriString">
        /// The String that contains a valid Uri.
        /// </param>
        public IdentityProviderUriProvider(string uriString) : 
            this(new Uri(uriString))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentityProviderUriProvider"/> class.
        /// </summary>
        /// <param name="uri">
        /// The instance of <seealso cref="System.Uri"/>.
        /// </param>
        public IdentityProviderUriProvider(Uri uri)
        {
            // Checked at construction, although the normalization runs only on first GetAsync.
            if (uri == default) throw new ArgumentNullException(nameof(uri));

            _baseAddress = new AsyncLazy<Uri>(() => GetBaseAddressAsync(uri));
        }

        /// <inheritdoc/>
        public Task<Uri> GetAsync()
        {
            return _baseAddress.Task;
        }

        private static async Task<Uri> GetBaseAddressAsync(IConfigurationManager configurationManager)
        {
            var reader = await configurationManager.GetSystemReaderAsync();
            var uri = await reader.GetUriAsync("Common.Web.IDP.IdentityProviderUri");
            return await GetBaseAddressAsync(uri);
        }

        private static Task<Uri> GetBaseAddressAsync(Uri uri)
        {
            var uriBuilder = new UriBuilder(uri);
            uriBuilder.Path = Regex.Replace(uriBuilder.Path, "^(\\/.*?)(?<=\\/)(REST\\/V1|V1)(.*)$", "$1",
                RegexOptions.IgnoreCase);
            // A trailing slash is required; without it, relative request paths would replace the
            // last path segment of the base address.
            if (!uriBuilder.Path.EndsWith('/')) uriBuilder.Path += '/';
            return Task.FromResult(uriBuilder.Uri);
        }
    }
}
