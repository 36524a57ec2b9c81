using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using NetEscapades.AspNetCore.SecurityHeaders.Infrastructure;
using Velletec.MetaService.Client.Abstractions;
using WE.Flow.Html.Core.Optional.Helpers;

namespace WE.Flow.Html.Core.Optional.Middleware.CSP;
/// <summary>
/// Caches one security header policy per domain id, each built from a shared template. Empty or
/// invalid ids share the "*" policy.
/// </summary>
public class HeaderPolicyCollectionSelector
{
  private readonly HeaderPolicyCollection _template;
  /// <summary>
  /// Guards _policies. Lookups share the lock, and inserts take it exclusively.
  /// </summary>
  private readonly ReaderWriterLockSlim _lock = new();
  private readonly Dictionary<string, IReadOnlyHeaderPolicyCollection> _policies = new();
  private readonly RecommendedSecurityHeadersOptions _options;
  private readonly IConfigurationManager _configurationManager;

  public HeaderPolicyCollectionSelector(
    RecommendedSecurityHeadersOptions options,
    IConfigurationManager configurationManager)
  {
    _options = options;
    _configurationManager = configurationManager;
    // The template must exist before the "*" policy is built from it.
    _template = CreateTemplate();
    // "*" is added here and never removed, so the fallback lookups below cannot miss.
    _policies.Add("*", CreatePolicyFor("*"));
  }

  private static HeaderPolicyCollection CreateTemplate()
  {
    HeaderPolicyCollection template = new();
    template.AddContentTypeOptionsNoSniff();
    template.AddStrictTransportSecurityMaxAge();
    template.AddReferrerPolicyStrictOriginWhenCrossOrigin();
    template.RemoveServerHeader();
    template.AddCrossOriginResourcePolicy(builder => builder.SameSite());
    return template;
  }

  public IReadOnlyHeaderPolicyCollection GetPolicy(string? domainId)
  {
    // First we get the lock to look up our domain in our dictionary and if found returns it.
    _lock.EnterReadLock();
    try
    {
      if (string.IsNullOrEmpty(domainId)) // Cannot find out wich domain we have 
      {
        // A null or empty id gets the default policy.
        return _policies["*"]; //*= our default domain set in constructor
      }
      // Do we have a csp policy for our selected domain, if yes return it
      if (_policies.TryGetValue(domainId, out IReadOnlyHeaderPolicyCollection? policy))
      {
        return policy; //Quit here we have our csp policy for our domain
      }
    }
    finally
    {
      _lock.ExitReadLock();
    }
    // if we pass above nothing found and we need to find the correct domain whitelisting
    // is it a valid and correct domain in our Configuration manager
    bool validDomain = DomainHelperLite.IsValidDomain(domainId, _configurationManager);
    if (!validDomain) // If not a valid domain return the default. Potential security breach
    {
      // A read lock is still needed, since another thread may be inserting into the dictionary.
      _lock.EnterReadLock();
      try
      {
        return _policies["*"]; //*= our default domain set in constructor
      }
      finally
      {
        _lock.ExitReadLock();
      }
    }
    // The domain is valid create the necessary policy for it and return it
    IReadOnlyHeaderPolicyCollection createdPolicy = CreatePolicyFor(domainId);
    // Ok insert our newly created csp policy for our working domain
    _lock.EnterWriteLock();
    try
    {
      //Try again within upgraded locks just to make sure
      if (_policies.TryGetValue(domainId, out IReadOnlyHeaderPolicyCollection? policy))
      {
        return policy;  // Someone just beat us to it which means we return the one that is there.
      }
      _policies.Add(domainId, createdPolicy);
      return createdPolicy;
    }
    finally
    {
      _lock.ExitWriteLock();
    }
  }
  /// <summary>
  /// Builds a fresh policy on every call without caching it, reading this domain's configuration
  /// synchronously.
  /// </summary>
  public IReadOnlyHeaderPolicyCollection CreatePolicyFor(string domainId)
  {

    // Copied so per-domain CSP rules never reach the template shared by all domains.
    HeaderPolicyCollection result = _template.Copy();
    IConfigurationReader cfgReader = _configurationManager.GetReader(domainId);

    result.AddContentSecurityPolicy(builder =>
    {
      // Convert to List so that we can add our potential $key$ values
      List<CSPAllowedUrl> list = _options.AllowedUrls.Select(a => new CSPAllowedUrl { Target = a.Target, Url = a.Url }).ToList();
      // Get the url values from variables
      list.ForEach(a =>
      {
        if (a.Url.StartsWith("mak://", StringComparison.OrdinalIgnoreCase))
        {
          // Read from our configuration system and replace with what we found in meta variable system
          a.Url = cfgReader.GetUriAsync(a.Url).GetAwaiter().GetResult().ToString();
        }
      });
      // Cannot window.fetch against external domains from CSP unless matching specific domain name here below
      // Fix sociallogin domain specific
      if (!string.IsNullOrEmpty(_options.UrlWhitelistKey))
      {
        // Per-domain entries are appended after the shared ones, and duplicates are kept.
        CSPOverride? cspOverride = cfgReader.Get<CSPOverride>(_options.UrlWhitelistKey);
        if ((cspOverride is not null) && (cspOverride.AllowedUrls.Count > 0))
        {
          list.AddRange(cspOverride.AllowedUrls);
        }
      }
      // BaseUri
      NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.BaseUriDirectiveBuilder baseUri = builder.AddBaseUri().Self();
      list.Where(a => a.Target == CSPTarget.BaseUri).ToList().ForEach(a => baseUri.From(a.Url));
      // Default
      NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.DefaultSourceDirectiveBuilder defaultSrc = builder.AddDefaultSrc().Self();
      list.Where(a => a.Target == CSPTarget.Default).ToList().ForEach(a => defaultSrc.From(a.Url));

      // Script
      NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.ScriptSourceDirectiveBuilder scriptSrc = builder.AddScriptSrc().Self().UnsafeEval();
      list.Where(a => a.Target == CSPTarget.ScriptSrc).ToList().ForEach(a => scriptSrc.From(a.Url));

      // ScriptSrcElem
      NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.ScriptSourceElemDirectiveBuilder scriptSrcElem = builder.AddScriptSrcElem().Self();
      // When developing locally we need to add the pattern domain
      if (cfgReader.TryGetBool("Common.Environment.InternalTestEnvironment", out bool internalTest) && internalTest) //Dev
      {
        _ = scriptSrcElem.From("*.devlab.example");
      }
      list.Where(a => a.Target == CSPTarget.ScriptSrcElem).ToList().ForEach(a => scriptSrcElem.From(a.Url));

      // ScriptSrcAttr
      if (HasExtraUrlsForTarget(list, CSPTarget.ScriptSrcAttr))
      {
        NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.ScriptSourceAttrDirectiveBuilder scriptSrcAttr = builder.AddScriptSrcAttr().Self();
        list.Where(a => a.Target == CSPTarget.ScriptSrcAttr).ToList().ForEach(a => scriptSrcAttr.From(a.Url));
      }

      // StyleSrc
      NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.StyleSourceDirectiveBuilder styleSrc = builder.AddStyleSrc().Self().UnsafeInline();
      list.Where(a => a.Target == CSPTarget.StyleSrc).ToList().ForEach(a => styleSrc.From(a.Url));

      // StyleSrcAttr
      if (HasExtraUrlsForTarget(list, CSPTarget.StyleSrcAttr))
      {
        NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.StyleSourceAttrDirectiveBuilder styleSrcAttr = builder.AddStyleSrcAttr().Self();
        list.Where(a => a.Target == CSPTarget.StyleSrcAttr).ToList().ForEach(a => styleSrcAttr.From(a.Url));
      }

      // StyleSrcElem
      if (HasExtraUrlsForTarget(list, CSPTarget.StyleSrcElem))
      {
        NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.StyleSourceElemDirectiveBuilder styleSrcElem = builder.AddStyleSrcElem().Self();
        list.Where(a => a.Target == CSPTarget.StyleSrcElem).ToList().ForEach(a => styleSrcElem.From(a.Url));
      }

      // FrameAncestors. Not visible as we are not apart of this
      NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.FrameAncestorsDirectiveBuilder frameAncestors = builder.AddFrameAncestors().Self();
      list.Where(a => a.Target == CSPTarget.FrameAncestors).ToList().ForEach(a => frameAncestors.From(a.Url));

      // FrameSrc
      NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.FrameSourceDirectiveBuilder frameSrc = builder.AddFrameSrc().Self().Blob();
      list.Where(a => a.Target == CSPTarget.FrameSrc).ToList().ForEach(a => frameSrc.From(a.Url));

      // FormAction
      NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.FormActionDirectiveBuilder formAction = builder.AddFormAction().Self();
      list.Where(a => a.Target == CSPTarget.FormAction).ToList().ForEach(a => formAction.From(a.Url));

      // FontSrc
      NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.FontSourceDirectiveBuilder fontSrc = builder.AddFontSrc().Self().Data();
      list.Where(a => a.Target == CSPTarget.FontSrc).ToList().ForEach(a => fontSrc.From(a.Url));

      // ImgSrc
      NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.ImageSourceDirectiveBuilder imgSrc = builder.AddImgSrc().Self().Data().Blob();
      list.Where(a => a.Target == CSPTarget.ImgSrc).ToList().ForEach(a => imgSrc.From(a.Url));

      // ConnectSrc
      if (HasExtraUrlsForTarget(list, CSPTarget.ConnectSrc))
      {
        NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.ConnectSourceDirectiveBuilder connectSrc = builder.AddConnectSrc().Self();
        list.Where(a => a.Target == CSPTarget.ConnectSrc).ToList().ForEach(a => connectSrc.From(a.Url));
      }

      // ObjectSrc
      if (HasExtraUrlsForTarget(list, CSPTarget.ObjectSrc))
      {
        NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.ObjectSourceDirectiveBuilder objectSrc = builder.AddObjectSrc().Self();
        list.Where(a => a.Target == CSPTarget.ObjectSrc).ToList().ForEach(a => objectSrc.From(a.Url));
      }

      // MediaSrc
      NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy.MediaSourceDirectiveBuilder mediaSrc = builder.AddMediaSrc().Self().Blob();
      list.Where(a => a.Target == CSPTarget.MediaSrc).ToList().ForEach(a => mediaSrc.From(a.Url));


    }, _options.ReportOnly);
    return result;
  }

  private static bool HasExtraUrlsForTarget(List<CSPAllowedUrl> urls, CSPTarget target)
  {
    return urls.Any(u => u.Target == target);
  }
}
