/*
 * Kinds of change a pending modification can represent, with explicit values from zero through
 * five.
 */
namespace Velletec.MetaService.Client.Abstractions
{
    public enum ModifiedConfigurationAction
    {
        Detached = 0,
        Unchanged = 1,
        Added = 2,
        Deleted = 3,
        Modified = 4,
        Validated = 5
    }
}
