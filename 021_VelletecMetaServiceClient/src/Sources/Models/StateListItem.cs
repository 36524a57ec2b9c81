/*
 * Wraps one payload with the state requested for it and the result and message reported for it;
 * the constructor converts an abstraction action into that state.
 */
using Velletec.MetaService.Client.Abstractions;

namespace Velletec.MetaService.Client.Sources.Models;

internal class StateListItem<T>
{
    public StateListItem()
    {
    }

    public StateListItem(T item, ModifiedConfigurationAction action)
    {
        Item = item;
        State = action.ToModelItemState();
    }

    public T? Item { get; set; }

    public ItemState State { get; set; }

    public ItemResult Result { get; set; }

    public string? ResultMessage { get; set; }
}
