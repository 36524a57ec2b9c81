/*
 * Three visibility levels, running from Hidden at zero to Visible at two.
 */
namespace Velletec.MetaService.Client.Abstractions
{
    public enum Visibility
    {
        Hidden = 0,
        ReadOnly = 1,
        Visible = 2
    }
}
