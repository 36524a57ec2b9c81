/*
 * Decides whether detailed error information may be shown. It is always shown in the Development
 * or WSL host environments. Elsewhere it depends only on whether the feature control reports the
 * Flow_ErrorDetails feature as on.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using System.Threading.Tasks;
using WE.Flow.Html.Contracts.Interfaces;

namespace WE.Flow.Html.Core.Optional.Helpers
{
    public class ErrorDetailsControl : IErrorDetailsControl
    {
        private readonly IWebHostEnvironment _environment;

        private readonly IFeatureControlLite _featureControl;

        public ErrorDetailsControl(IWebHostEnvironment environment, IFeatureControlLite featureControl)
        {
            _environment = environment;
            _featureControl = featureControl;
        }

        public async Task<bool> ShowErrorDetails()
        {
            if (_environment.IsDevelopment() || _environment.IsEnvironment("WSL"))
            {
                return true;
            }

            return await _featureControl.HasFeatureAsync("Flow_ErrorDetails");
        }
    }
}
