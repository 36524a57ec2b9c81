/*
 * Configuration source kinds; the unit-testing options choose primary and secondary ones.
 */
namespace Velletec.MetaService.Client.Options
{
    public enum ConfigurationSource
    {
        Developer = 0,
        Empty = 1,
        Memory = 2,
        MetaService = 3
    }
}
