/*
 * State values: Hidden is zero and the default, Visible is 1, ReadOnly is 2.
 */
namespace Velletec.MetaService.Client.Sources.Models
{
    internal enum State
    {
        Hidden,
        Visible = 1,
        ReadOnly = 2
    }
}
