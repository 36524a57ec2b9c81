/*
 * Registers the localization middleware with options built here from the application type. These
 * options are passed directly and are not taken from dependency injection.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Options;
using Cosmos.AspNetCore.Localization;

namespace Cosmos.AspNetCore.Builder;

public static class LocalizationApplicationBuilderExtensions
{
    public static IApplicationBuilder UseLocalization(this IApplicationBuilder app, ApplicationType applicationType)
    {
        if (app == null)
        {
            throw new ArgumentNullException(nameof(app));
        }

        LocalizationMiddlewareOptions options = new LocalizationMiddlewareOptions();
        // The constructor has already applied Api defaults; this call replaces them, so a Web
        // application gets every culture source and every write turned on.
        options.SetDefaultsByApplicationType(applicationType);
        app.UseMiddleware<LocalizationMiddleware>(Options.Create(options));
        return app;
    }
}
