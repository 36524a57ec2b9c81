namespace Velletec.MemoryCache.Client;

/// <summary>
/// A value with a default that remembers whether it has been set, so configure steps that run later
/// only fill in what the caller left alone. Assigning a plain value (implicit conversion) marks it
/// as set.
/// </summary>
public class Settable<T>
{
    /// <summary>
    /// Creates an unset value holding <paramref name="defaultValue"/>.
    /// </summary>
    public Settable(T defaultValue)
    {
        Value = defaultValue;
    }

    private Settable(T value, bool hasBeenSet)
    {
        Value = value;
        HasBeenSet = hasBeenSet;
    }

    public T Value { get; }

    public bool HasBeenSet { get; }

    public static implicit operator Settable<T>(T value) => new(value, true);

    public override string? ToString() => Value?.ToString();
}
