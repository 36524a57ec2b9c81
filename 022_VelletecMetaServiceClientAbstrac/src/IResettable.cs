/*
 * Reset contract with two overloads: one without arguments and one that takes a domain id.
 */
namespace Velletec.MetaService.Client.Abstractions
{
    public interface IResettable
    {
        void Reset();
        void Reset(string domainId);
    }
}
