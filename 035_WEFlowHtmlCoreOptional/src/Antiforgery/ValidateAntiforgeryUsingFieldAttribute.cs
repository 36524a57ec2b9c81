/*
 * MVC action filter that rejects requests whose token, checked through
 * `AntiforgeryHelper.IsValidUsingField`, is invalid. Unlike the header-based filter, it has no
 * whitelist and no options constructor. Only a safe verb or a skip attribute exempts a request.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;

namespace WE.Flow.Html.Core.Optional.Antiforgery
{
    public class ValidateAntiforgeryUsingFieldAttribute : ActionFilterAttribute
    {
        private readonly AntiforgeryHelper _antiforgeryHelper;

        public ValidateAntiforgeryUsingFieldAttribute()
        {
            // The cookie name is fixed here and is not read from `ValidateAntiforgeryOptions`.
            _antiforgeryHelper = new AntiforgeryHelper("LEGACY-TOKEN");
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var httpRequest = context.HttpContext.Request;
            // The check order matches the other filter, minus the path whitelist.
            if (!_antiforgeryHelper.IsSafeVerb(httpRequest.Method)
                && !HasSkipAttribute(context.ActionDescriptor)
                && !_antiforgeryHelper.IsValidUsingField(httpRequest))
            {
                context.Result = new BadRequestObjectResult("XSRF validation failed");
            }
        }
        
        private static bool HasSkipAttribute(ActionDescriptor actionDescriptor)
        {
            return ActionHasSkipAttribute(actionDescriptor) || ControllerHasSkipAttribute(actionDescriptor);
        }
        
        private static bool ActionHasSkipAttribute(ActionDescriptor actionDescriptor)
        {
            // Only `SkipValidateAntiforgeryAttribute` exempts a request; this filter's own
            // presence obviously does not.
            return actionDescriptor.FilterDescriptors.Any(d => d.Filter is SkipValidateAntiforgeryAttribute);
        }
        
        private static bool ControllerHasSkipAttribute(ActionDescriptor actionDescriptor)
        {
            if (actionDescriptor is not ControllerActionDescriptor descriptor) return false;
            
            // Uses an exact type match on the action method's non-inherited attributes.
            return descriptor.MethodInfo.GetCustomAttributes(false).Any(a => a.GetType().Equals(typeof(SkipValidateAntiforgeryAttribute)));
        }
    }
}
