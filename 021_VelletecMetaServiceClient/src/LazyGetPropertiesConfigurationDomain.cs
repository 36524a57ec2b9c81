/*
 * Wraps a configuration domain so its cloud domain id and default culture are read from a
 * configuration reader the first time each is asked for, then cached by Lazy for the life of the
 * instance.
 */
namespace Velletec.MetaService.Client;

using System;
using System.Globalization;
using Abstractions;

internal class LazyGetPropertiesConfigurationDomain : ConfigurationDomainDecorator
{
	// Fields
	private readonly Lazy<string> _cloudDomainId;
	private readonly Lazy<CultureInfo> _defaultCulture;
	private readonly IConfigurationReader _reader;

	// Constructors
	public LazyGetPropertiesConfigurationDomain(IConfigurationDomain domain, IConfigurationReader reader) : base(domain)
	{
		_reader = reader ?? throw new ArgumentNullException(nameof(reader));
		_cloudDomainId = new(GetCloudDomainId);
		_defaultCulture = new(GetDefaultCulture);
	}

	// Properties
	public override string CloudDomainId => _cloudDomainId.Value;
	public override CultureInfo DefaultCulture => _defaultCulture.Value;
	
	// Methods
	private string GetCloudDomainId()
	{
		_reader.TryGetString("Common.Domain.CloudId", out var cloudDomainId);	
		// A missing setting gives an empty id rather than null.
		return cloudDomainId ?? string.Empty;
	}
			
	private CultureInfo GetDefaultCulture()
	{
		// An unknown culture name makes the CultureInfo constructor throw; Lazy caches that
		// exception and rethrows it on later reads.
		return new(_reader.GetString("Common.Culture.DefaultCulture"));
	}
}
