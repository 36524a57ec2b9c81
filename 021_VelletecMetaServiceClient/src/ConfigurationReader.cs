/*
 * Reads typed configuration objects and collections on top of a simple key/value reader. A root
 * key is taken from the argument or derived from the type and looked up, and the converter for the
 * type rebuilds the object, getting this reader so it can read further items. The Try variants
 * report absence or failure as a false flag instead of an exception.
 */
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Extensions;
using Velletec.MetaService.Client.Serialization;

namespace Velletec.MetaService.Client;

internal class ConfigurationReader : SimpleConfigurationReaderDecorator, IConfigurationReader
{
    private readonly ConfigurationSerializerOptions _serializerOptions;

    public ConfigurationReader(ISimpleConfigurationReader simpleReader) : base(simpleReader)
    {
        _serializerOptions = new ConfigurationSerializerOptions();
    }

    public async Task<T> GetAsync<T>(string rootKey = null)
    {
        var type = typeof(T);
        if (string.IsNullOrEmpty(rootKey))
            rootKey = type.GetConfigurationKey();

        var converter = _serializerOptions.GetConverter(type);
        // When the root item is missing, an empty String item for the root key is handed to the
        // converter instead of null, so conversion still runs.
        var configurationItem =
            (await TryGetItemAsync(rootKey).ConfigureAwait(false)).Item2 ?? new ConfigurationItem(rootKey,
                ConfigurationValueType.String);
        return (T)await converter.ReadAsObjectAsync(this, configurationItem).ConfigureAwait(false);
    }

    public async Task<(bool contains, T value)> TryGetAsync<T>(string rootKey = null)
    {
        var type = typeof(T);
        if (string.IsNullOrEmpty(rootKey))
            rootKey = type.GetConfigurationKey();

        var (success, _) = await TryGetItemAsync(rootKey).ConfigureAwait(false);
        if (!success)
            return (false, default);

        try
        {
            // GetAsync looks the root item up again; any exception it throws, such as a failed
            // conversion, is swallowed and reported as (false, default).
            T configuration = await GetAsync<T>(rootKey).ConfigureAwait(false);
            return (true, configuration);
        }
        catch
        {
            return (false, default);
        }
    }

    public async Task<IEnumerable<T>> GetCollectionAsync<T>(string rootKey = null)
    {
        // Collections are read as List<T>, and a null result becomes an empty sequence.
        var result = await GetAsync<List<T>>(rootKey).ConfigureAwait(false);
        return result ?? Enumerable.Empty<T>();
    }

    public async Task<(bool contains, IEnumerable<T> export)> TryGetCollectionAsync<T>(string rootKey = null)
    {
        var (success, result) = await TryGetAsync<List<T>>(rootKey).ConfigureAwait(false);
        if (!success)
            return (false, Enumerable.Empty<T>());

        return (true, result ?? Enumerable.Empty<T>());
    }
}
