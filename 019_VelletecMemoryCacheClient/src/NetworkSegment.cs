/*
 * A named network segment and its cache host names.
 */
namespace Velletec.MemoryCache.Client
{
  internal class NetworkSegment
  {
    private List<string>? _hosts;

    public string Name { get; set; } = default!;

    public List<string> Hosts 
    {
      // When unset, each read returns a new empty list, so items added to it are lost.
      get => _hosts ?? new List<string>();
      set => _hosts = value; 
    }
  }
}
