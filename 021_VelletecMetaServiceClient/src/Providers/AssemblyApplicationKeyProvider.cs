/*
 * Uses the entry assembly's name as the application key, falling back to the assembly containing
 * this code when there is no entry assembly.
 */
using System.Reflection;

namespace Velletec.MetaService.Client.Providers;

internal class AssemblyApplicationKeyProvider : IApplicationKeyProvider
{
    public string Get() => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
}
