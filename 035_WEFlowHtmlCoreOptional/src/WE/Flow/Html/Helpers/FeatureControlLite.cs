/*
 * Answers feature and environment questions by reading boolean values from a configuration reader;
 * a missing or unreadable value always counts as false.
 */
using Velletec.MetaService.Client.Abstractions;
using System.Threading.Tasks;

namespace WE.Flow.Html.Helpers
{
  public class FeatureControlLite : WE.Flow.Html.Contracts.Interfaces.IFeatureControlLite
  {
    private readonly IConfigurationReader _configurationReader;
    public FeatureControlLite(IConfigurationReader configurationReader)
    {
      _configurationReader = configurationReader;
    }
    public async Task<bool> HasFeatureAsync(string featureMetaKey)
    {
      // All feature must be placed in shared meta variables
      string completeKey = "Common.Features." + featureMetaKey;
      (bool success, bool hasFeature) = await _configurationReader.TryGetBoolAsync(completeKey);
      // For example, HasFeatureAsync("Flow_SourceMaps") reads Common.Features.Flow_SourceMaps and
      // returns true only if the read succeeds and the value is true.
      return success && hasFeature;
    }

    public async Task<bool> ProductionMode()
    {
      // A failed read makes DevelopmentMode false, so an absent setting means production mode.
      return !await DevelopmentMode();
    }

    public async Task<bool> DevelopmentMode()
    {
      (bool success, bool developmentMode) = await _configurationReader.TryGetBoolAsync("Common.Environment.InternalTestEnvironment");
      return success && developmentMode;
    }
  }
}
