/*
 * Adapts an existing configuration manager to the decorator base: CreateManager returns that same
 * instance, and a null manager is rejected when the decorator is constructed.
 */
using Microsoft.Extensions.Primitives;
using Velletec.MetaService.Client.Abstractions;
using System;

namespace Velletec.MetaService.Client;

internal class ConfigurationManagerDecorator : AbstractConfigurationManagerDecorator
{
  protected ConfigurationManagerDecorator(IConfigurationManager manager)
  {
    _manager = manager ?? throw new ArgumentNullException(nameof(manager));
  }

  protected override IConfigurationManager CreateManager() => _manager;

  private readonly IConfigurationManager _manager;
}
