/*
 * Forwards AddValue, RemoveValue and RemoveValues unchanged to a wrapped
 * IBufferedSimpleConfigurationItems, so a subclass overrides only the calls it needs to intercept
 * and leaves the rest to the inner instance. The constructor is protected, so instances come only
 * from subclasses, and a null inner instance throws.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client;

internal class BufferedSimpleConfigurationItemsDecorator : IBufferedSimpleConfigurationItems
{
    private readonly IBufferedSimpleConfigurationItems _items;

    protected BufferedSimpleConfigurationItemsDecorator(IBufferedSimpleConfigurationItems items)
    {
        _items = items ?? throw new ArgumentNullException(nameof(items));
    }

    public virtual void AddValue(Visibility visibility, string key, string value, bool overrideExisting, Culture? culture = null)
    {
        _items.AddValue(visibility, key, value, overrideExisting, culture);
    }

    public virtual void RemoveValue(string key, Culture? culture = null)
    {
        _items.RemoveValue(key, culture);
    }

    public virtual void RemoveValues(string rootKey)
    {
        _items.RemoveValues(rootKey);
    }
}
