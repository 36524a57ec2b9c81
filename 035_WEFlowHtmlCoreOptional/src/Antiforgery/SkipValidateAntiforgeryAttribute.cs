/*
 * Adds nothing to ActionFilterAttribute; applying it only marks an action with this type.
 */
using Microsoft.AspNetCore.Mvc.Filters;

namespace WE.Flow.Html.Core.Optional.Antiforgery
{
    public class SkipValidateAntiforgeryAttribute : ActionFilterAttribute
    {
        public SkipValidateAntiforgeryAttribute()
        { }
    }
}
