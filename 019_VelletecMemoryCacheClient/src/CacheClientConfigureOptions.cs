using Microsoft.Extensions.Options;

namespace Velletec.MemoryCache.Client
{
  /// <summary>
  /// Applies the default pool and timeout settings to every endpoint that does not set its own
  /// (<see cref="CacheEndPoint"/>: "if not set use" the Default values of the options).
  /// </summary>
  internal class CacheClientConfigureOptions : IPostConfigureOptions<VelletecCacheOptions>
  {
    public void PostConfigure(string? name, VelletecCacheOptions options)
    {
      if (options == null)
      {
        throw new ArgumentNullException(nameof(options));
      }

      foreach (var endPoint in options.EndPoints)
      {
        // 0 is the unset value of these settings.
        if (endPoint.MinPoolSize == 0)
        {
          endPoint.MinPoolSize = options.DefaultMinPoolSize.Value;
        }
        if (endPoint.MaxPoolSize == 0)
        {
          endPoint.MaxPoolSize = options.DefaultMaxPoolSize.Value;
        }
        if (endPoint.TimeoutMs == 0)
        {
          endPoint.TimeoutMs = options.DefaultTimeoutMs.Value;
        }
      }
    }
  }
}
