/*
 * The scope a key's values live in: system, domain, or both.
 */
namespace Velletec.MetaService.Client.Abstractions
{
    public enum ValueRealm
    {
        System = 0,
        Domain = 1,
        SystemAndDomain = 2,
    }
}
