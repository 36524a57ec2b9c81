/*
 * Rejects MVC actions whose request fails the antiforgery token check by putting a 400 result in
 * place of the action. The checks run in a fixed order: safe verbs, skip attributes and
 * whitelisted path prefixes each exempt a request before `AntiforgeryHelper.IsValid` runs. The
 * parameterless constructor uses an empty whitelist and the "LEGACY-TOKEN" cookie name. The
 * options constructor, which dependency injection prefers, takes both values from
 * `ValidateAntiforgeryOptions`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace WE.Flow.Html.Core.Optional.Antiforgery
{
    public class ValidateAntiforgeryAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Path prefixes exempt from validation; both constructors assign it.
        /// </summary>
        private readonly IList<string>? _whitelist;
        private readonly AntiforgeryHelper _antiforgeryHelper;

        public ValidateAntiforgeryAttribute()
        {
            _whitelist = new List<string>();
            _antiforgeryHelper = new AntiforgeryHelper("LEGACY-TOKEN");
        }

        [ActivatorUtilitiesConstructor]
        public ValidateAntiforgeryAttribute(IOptions<ValidateAntiforgeryOptions> options)
        {
            _whitelist = options.Value.Whitelist;
            _antiforgeryHelper = new AntiforgeryHelper(options.Value.CookieName);
        }

        private bool IsWhitelisted(PathString path)
        {
            // `StartsWithSegments` matches whole segments, so "/api/v1/operational" covers
            // "/api/v1/operational/x" but not "/api/v1/operationalx".
            return _whitelist!.Any(w => path.StartsWithSegments(w));
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var httpRequest = context.HttpContext.Request;

            // `&&` short-circuits, so the token is read only when no earlier condition exempts the
            // request.
            if (!_antiforgeryHelper.IsSafeVerb(httpRequest.Method) 
                && !HasSkipAttribute(context.ActionDescriptor) 
                && !IsWhitelisted(httpRequest.Path) 
                && !_antiforgeryHelper.IsValid(httpRequest))
            {
                // Setting `Result` stops the action from executing, and the client receives this
                // message with status 400.
                context.Result = new BadRequestObjectResult("XSRF validation failed");
            }
        }

        private static bool HasSkipAttribute(ActionDescriptor actionDescriptor)
        {
            return ActionHasSkipAttribute(actionDescriptor) || ControllerHasSkipAttribute(actionDescriptor);
        }

        private static bool ActionHasSkipAttribute(ActionDescriptor actionDescriptor)
        {
            // An action that carries the field-based filter is exempt here, because that filter
            // runs its own check and the request must not be validated twice in conflicting ways.
            return actionDescriptor.FilterDescriptors.Any(d => d.Filter is SkipValidateAntiforgeryAttribute) 
                   || actionDescriptor.FilterDescriptors.Any(d => d.Filter is ValidateAntiforgeryUsingFieldAttribute);
        }

        private static bool ControllerHasSkipAttribute(ActionDescriptor actionDescriptor)
        {
            // Actions that are not controller actions have no `MethodInfo` to inspect, so they
            // count as not skipped.
            if (actionDescriptor is not ControllerActionDescriptor descriptor) return false;

            // Reads the action method's own attributes without inherited ones; exact type equality
            // means subclasses of these attributes do not match.
            return descriptor.MethodInfo.GetCustomAttributes(false).Any(a => a.GetType().Equals(typeof(SkipValidateAntiforgeryAttribute))) 
                   || descriptor.MethodInfo.GetCustomAttributes(false).Any(a => a.GetType().Equals(typeof(ValidateAntiforgeryUsingFieldAttribute)));
        }
    }
}
