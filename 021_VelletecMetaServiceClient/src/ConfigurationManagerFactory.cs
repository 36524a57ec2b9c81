/*
 * Creates configuration managers from injected dependencies. Every dependency is required, and the
 * constructor throws ArgumentNullException for any null one. Each call to CreateManager builds a
 * new ConfigurationManager. When caching is enabled and unit-testing mode is off, it wraps that
 * manager in a TimerResettableConfigurationManager, which gets the same reset events and the cache
 * reset interval.
 */
using Microsoft.Extensions.Primitives;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Events;
using Velletec.MetaService.Client.Options;
using System;

namespace Velletec.MetaService.Client;

internal class ConfigurationManagerFactory : AbstractConfigurationManagerDecorator
{
    public ConfigurationManagerFactory(
      IApplicationKeyProvider applicationKeyProvider,
      IConfigurationReaderFactory readerFactory,
      IConfigurationWriterFactory writerFactory,
      IConfigurationSource configurationSource,
      IUserConfigurationSource userConfigurationSource,
      ICultureProvider cultureProvider,
      ICacheOptions cacheOption,
      IResetEvents resetEvents,
      IUnitTestingOptions unitTestingOptions
    ) {
      _applicationKeyProvider = applicationKeyProvider ?? throw new ArgumentNullException(nameof(applicationKeyProvider));
      _readerFactory = readerFactory ?? throw new ArgumentNullException(nameof(readerFactory));
      _writerFactory = writerFactory ?? throw new ArgumentNullException(nameof(writerFactory));
      _configurationSource = configurationSource ?? throw new ArgumentNullException(nameof(configurationSource));
      _userConfigurationSource = userConfigurationSource ?? throw new ArgumentNullException(nameof(userConfigurationSource));
      _cultureProvider = cultureProvider ?? throw new ArgumentNullException(nameof(cultureProvider));
      // The parameter is named cacheOption but is stored as _cacheOptions, and the null check
      // reports the parameter's name.
      _cacheOptions = cacheOption ?? throw new ArgumentNullException(nameof(cacheOption));
      _resetEvents = resetEvents ?? throw new ArgumentNullException(nameof(resetEvents));
      _unitTestingOptions = unitTestingOptions ?? throw new ArgumentNullException(nameof(unitTestingOptions));
    }

    protected override IConfigurationManager CreateManager()
    {
      // The same reset events instance goes to the inner manager and, below, to the caching
      // wrapper.
      IConfigurationManager manager = new ConfigurationManager(_applicationKeyProvider, _readerFactory, _writerFactory, _configurationSource, _userConfigurationSource, _cultureProvider, _resetEvents);
      // Inject a caching Manager if enabled
      if (!_cacheOptions.Enabled || _unitTestingOptions.Enabled) return manager;
      // The reset interval comes unchanged from the cache options.
      return new TimerResettableConfigurationManager(manager, _resetEvents, _cacheOptions.ResetInterval);
    }

    private readonly IApplicationKeyProvider _applicationKeyProvider;
    private readonly IConfigurationReaderFactory _readerFactory;
    private readonly IConfigurationWriterFactory _writerFactory;
    private readonly IConfigurationSource _configurationSource;
    private readonly IUserConfigurationSource _userConfigurationSource;
    private readonly ICultureProvider _cultureProvider;
    private readonly ICacheOptions _cacheOptions;
    private readonly IResetEvents _resetEvents;
    private readonly IUnitTestingOptions _unitTestingOptions;
}
