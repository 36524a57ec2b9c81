/*
 * Supplies the HTTP-aware default context provider to SysLogClientOptions when the options are
 * built, passing it the accessor injected through DI.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Velletec.SysLog.Client.Http.Providers;
using Velletec.SysLog.Client.Options;
using System;

namespace Velletec.SysLog.Client.Http.Options
{
    internal class ConfigureSysLogClientOptions : IConfigureOptions<SysLogClientOptions>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public ConfigureSysLogClientOptions(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        }

        public void Configure(SysLogClientOptions options)
        {
            // Leaves a provider set by earlier configuration alone; only a null value is replaced.
            if (options.DefaultContextProvider == null)
            {
                options.DefaultContextProvider = new HttpContextDefaultContextProvider(_httpContextAccessor);
            }
        }
    }
}
