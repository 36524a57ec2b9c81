namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// Two-way conversion between a value of T and its string form.
    /// </summary>
    public interface IStringSerializer<T>
    {
        string Serialize(T value);
        T Deserialize(string value);
    }
}
