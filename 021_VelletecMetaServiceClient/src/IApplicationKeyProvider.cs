/*
 * Supplies an application key string through a single parameterless Get call.
 */
namespace Velletec.MetaService.Client
{
    public interface IApplicationKeyProvider
    {
        string Get();
    }
}
