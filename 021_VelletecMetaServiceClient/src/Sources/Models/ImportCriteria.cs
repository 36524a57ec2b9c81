/*
 * Three import modes numbered 0 to 2, with AddValue as the default.
 */
namespace Velletec.MetaService.Client.Sources.Models
{
    internal enum ImportCriteria
    {
        AddValue = 0,
        AddValueOnce = 1,
        SetValueState = 2
    }
}
