/*
 * Replaces a null UnitTesting with a fresh default instance, because resolving IUnitTestingOptions
 * reads that property.
 */
using Microsoft.Extensions.Options;

namespace Velletec.Runtime.Options
{
    internal class PostConfigureRuntimeInformationOptions : IPostConfigureOptions<RuntimeInformationOptions>
    {
        public void PostConfigure(string name, RuntimeInformationOptions options)
        {
            options.UnitTesting ??= new UnitTestingOptions();
        }
    }
}
