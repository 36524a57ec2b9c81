namespace Velletec.MetaService.Client.Abstractions
{
    /// <summary>
    /// The value type of a key; the numbers are the meta service's wire codes.
    /// </summary>
    public enum ConfigurationValueType
    {
        Undefined = 0,
        Node = 1,
        List = 2,
        String = 3,
        Int = 4,
        DateTime = 5,
        Bool = 6,
        Html = 7,
        Password = 8
    }
}
