/*
 * Configuration shapes for extra Content-Security-Policy sources: a list of URLs, each tagged with
 * the directive it should be added to.
 */
using System.Collections.Generic;
using Velletec.MetaService.Client.Abstractions;
using Velletec.MetaService.Client.Abstractions.Serialization.Converters;
namespace WE.Flow.Html.Core.Optional.Middleware.CSP;
public class CSPOverride
{
  public List<CSPAllowedUrl> AllowedUrls { get; set; } = new();
}
public class CSPAllowedUrl
{
  public CSPTarget Target { get; set; }
  [ConfigurationConverter(typeof(UriToStringConverter))]
  public string Url { get; set; } = "";
}
