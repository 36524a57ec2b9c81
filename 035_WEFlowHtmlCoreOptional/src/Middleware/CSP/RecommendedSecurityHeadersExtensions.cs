/*
 * Registers the security-header pipeline in one of two variants, which differ only in the selector
 * type they register. Each builds the options once, runs the optional callback on them, and
 * registers that instance and the selector as singletons, so one policy cache serves the whole
 * app. The per-request policy selector reads the domain id from the request and asks the selector
 * for its policy, passing "*" when no id is found.
 */
using Microsoft.Extensions.DependencyInjection;

namespace WE.Flow.Html.Core.Optional.Middleware.CSP
{

    public static class RecommendedSecurityHeadersExtensions
    {
        /// <summary>
        /// Call this method in your startup to register basic security headers for Flow apps
        /// </summary>
        public static void AddSecurityHeadersSuitableForFlow(this IServiceCollection services, Action<RecommendedSecurityHeadersOptions>? configureOptions = null)
        {
            var options = new RecommendedSecurityHeadersOptions();
            configureOptions?.Invoke(options);

            services.AddSingleton(options);
            services.AddSingleton<HeaderPolicyCollectionSelector>();

            services.AddSecurityHeaderPolicies()
                .SetPolicySelector(ctx =>
                {
                    var sp = ctx.HttpContext.RequestServices;
                    var selector = sp.GetService<HeaderPolicyCollectionSelector>();
                    var domainId = Helpers.DomainHelperLite.GetDomainId(ctx.HttpContext.Request);
                    return selector!.GetPolicy(domainId ?? "*");
                });
        }

        public static void AddSecurityHeadersSuitableForWebModule(this IServiceCollection services, Action<RecommendedSecurityHeadersOptions>? configureOptions = null)
        {
            var options = new RecommendedSecurityHeadersOptions();
            configureOptions?.Invoke(options);

            services.AddSingleton(options);
            services.AddSingleton<HeaderPolicyCollectionSelectorWebModule>();

            services.AddSecurityHeaderPolicies()
                .SetPolicySelector(ctx =>
                {
                    var sp = ctx.HttpContext.RequestServices;
                    var selector = sp.GetService<HeaderPolicyCollectionSelectorWebModule>();
                    var domainId = Helpers.DomainHelperLite.GetDomainId(ctx.HttpContext.Request);
                    // GetService returns the singleton registered above; an id that is empty or
                    // unknown still ends at the "*" policy inside GetPolicy.
                    return selector!.GetPolicy(domainId ?? "*");
                });
        }
    }
}
