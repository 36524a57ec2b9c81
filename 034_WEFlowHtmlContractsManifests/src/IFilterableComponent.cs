/*
 * Exposes ModuleRoles, the role list shared by five manifest kinds.
 */
using System.Collections.Generic;

namespace WE.Flow.Html.Contracts.Manifests
{
    public interface IFilterableComponent
    {
        IEnumerable<string> ModuleRoles { get; set; }
    }
}
