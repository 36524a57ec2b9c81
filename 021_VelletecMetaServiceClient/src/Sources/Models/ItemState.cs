/*
 * Item states as distinct powers of two from 1 to 32. No member is zero, so default(ItemState)
 * matches no name.
 */
namespace Velletec.MetaService.Client.Sources.Models
{
    internal enum ItemState
    {
        Detached = 1,
        Unchanged = 2,
        Added = 4,
        Deleted = 8,
        Modified = 16,
        Validated = 32
    }
}
