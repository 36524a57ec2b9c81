/*
 * Configuration value types, with Undefined as the default zero value.
 */
namespace Velletec.MetaService.Client.Sources.Models
{
    internal enum ConfigurationValueType
    {
        Undefined,
        Node,
        List,
        String,
        Int,
        DateTime,
        Bool,
        Html,
        Password
    }
}
