namespace Velletec.MetaService.Client.Abstractions.Serialization.Converters
{
    using System.Threading.Tasks;

    /// <summary>
    /// Reads a string property whose stored value is a URI or a <c>mak://</c>/<c>mpk://</c> reference, resolving the reference.
    /// </summary>
    public class UriToStringConverter : ConfigurationConverter<string>
    {
        /// <inheritdoc/>
        public override async Task<string> ReadAsync(ISimpleConfigurationReader reader, IConfigurationItem item)
        {
            // An empty value stays as it is; there is nothing to resolve.
            if (string.IsNullOrEmpty(item?.Value))
            {
                return item?.Value;
            }

            var uri = await reader.GetUriAsync(item.Value).ConfigureAwait(false);
            return uri?.ToString();
        }
    }
}
