using System.Reflection;

using Microsoft.Extensions.Configuration;

using Velletec.Deployment.Operational.Api.Information.Models;

namespace Velletec.Deployment.Operational.Api.Information;

/// <summary>
/// Represents the get application information query implementation that can get the application information from application data and assembly attributes.
/// </summary>
public class DefaultGetApplicationInformationQuery
    : IGetApplicationInformationQuery
{
    /// <summary>
    /// Gets an application setting whitelist used by the default query instance.
    /// </summary>
    protected static readonly ISet<string> DefaultAppSettingKeysWhitelist = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "ApplicationKey",
        "MetaServiceUri"
    };

    private readonly ISet<string> _appSettingKeysWhitelist;
    private readonly IConfiguration _configuration;

    /// <summary>
    /// Initializes a new instance of the <see cref="DefaultGetApplicationInformationQuery"/> class.
    /// This type is used to get the application information.
    /// </summary>
    /// <param name="configuration">
    /// Configuration to get velletec app settings instances from.
    /// </param>
    /// <param name="appSettingKeysWhitelist">
    /// Whitelist to filter velletec app settings from <paramref name="configuration"/>.
    /// By default contains corresponding velletec well known application setting keys.
    /// </param>
    public DefaultGetApplicationInformationQuery(IConfiguration configuration, ISet<string> appSettingKeysWhitelist = null)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _appSettingKeysWhitelist = appSettingKeysWhitelist ?? DefaultAppSettingKeysWhitelist;
    }

    /// <inheritdoc/>
    public virtual Task<ApplicationInformation> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        // The entry assembly can be null, for example under some test hosts, so this falls back to
        // the assembly of the runtime type. This keeps overrides reporting their own assembly.
        Assembly entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetAssembly(GetType());
        // An empty string is used when no assembly is found, so the name is never null.
        string name = entryAssembly?.GetName().Name ?? string.Empty;
        string product = GetAssemblyAttributeValue<AssemblyProductAttribute>(entryAssembly, x => x.Product);
        string informationalVersion =
            GetAssemblyAttributeValue<AssemblyInformationalVersionAttribute>(entryAssembly, x => x.InformationalVersion);
        string description = GetAssemblyAttributeValue<AssemblyDescriptionAttribute>(entryAssembly, x => x.Description);
        
        return Task.FromResult(new ApplicationInformation(name, product, informationalVersion, description,
            GetLoadedAssemblies(entryAssembly), GetAppSettings()));
    }

    /// <summary>
    /// Gets the application settings.
    /// </summary>
    protected virtual IEnumerable<AppSetting> GetAppSettings()
    {
        // The query is deferred; the configuration is read again each time the result is
        // enumerated.
        return _configuration
            .AsEnumerable()
            .Where(InWhitelist)
            .Select(x => new AppSetting(x.Key, x.Value));
    }

    /// <summary>
    /// Determines whether the application setting <paramref name="appSetting"/> is in whitelist or not.
    /// </summary>
    protected virtual bool InWhitelist(KeyValuePair<string, string> appSetting)
        => _appSettingKeysWhitelist.Contains(appSetting.Key);

    /// <summary>
    /// Gets the list of the loaded assemblies info from <paramref name="assembly"/> referenced assembly list.
    /// </summary>
    /// <param name="assembly">
    /// The parent assembly used to find referenced assembly list.
    /// </param>
    /// <returns>
    /// The list of the loaded assemblies info from <paramref name="assembly"/> referenced assembly list.
    /// </returns>
    protected virtual IEnumerable<AssemblyInfo> GetLoadedAssemblies(Assembly assembly)
    {
        // With no assembly there is nothing to list, so an empty list is returned instead of
        // throwing.
        if (assembly == default)
        {
            return Enumerable.Empty<AssemblyInfo>();
        }
        
        // The given assembly comes first, followed by its direct references only. References of
        // references are not included.
        var assemblyInfo = new List<AssemblyInfo> { CreateAssemblyInfo(assembly) };
        var referencedAssemblies = GetReferencedAssemblies(assembly).Select(CreateAssemblyInfo);
        assemblyInfo.AddRange(referencedAssemblies);

        return assemblyInfo;
    }

    /// <summary>
    /// Creates an assembly info for assembly instance <paramref name="assembly"/>.
    /// </summary>
    protected virtual AssemblyInfo CreateAssemblyInfo(Assembly assembly)
    {
        string name = assembly.GetName().Name;
        string fullName = assembly.GetName().FullName;
        string informationVersion =
            GetAssemblyAttributeValue<AssemblyInformationalVersionAttribute>(assembly, x => x.InformationalVersion);
        string description = GetAssemblyAttributeValue<AssemblyDescriptionAttribute>(assembly, x => x.Description);
        string product = GetAssemblyAttributeValue<AssemblyProductAttribute>(assembly, x => x.Product);
        string copyright = GetAssemblyAttributeValue<AssemblyCopyrightAttribute>(assembly, x => x.Copyright);

        return new AssemblyInfo(name, fullName, informationVersion, description, product, copyright);
    }

    private static IEnumerable<Assembly> GetReferencedAssemblies(Assembly assembly) =>
        assembly.GetReferencedAssemblies().Select(Assembly.Load);
    
    private static string GetAssemblyAttributeValue<T>(Assembly assembly, Func<T, string> getValueFunc)
        where T : Attribute =>
        TryGetAssemblyAttribute<T>(assembly, out T attribute)
            ? getValueFunc.Invoke(attribute) ?? string.Empty
            : string.Empty;
    
    private static bool TryGetAssemblyAttribute<T>(Assembly assembly, out T attribute)
        where T : Attribute
    {
        attribute = Attribute.GetCustomAttribute(assembly, typeof(T)) as T;
        
        return attribute != default;
    }
}
