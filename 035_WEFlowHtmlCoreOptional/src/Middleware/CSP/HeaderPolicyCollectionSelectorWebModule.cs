using Microsoft.AspNetCore.Builder;
using NetEscapades.AspNetCore.SecurityHeaders.Headers.ContentSecurityPolicy;
using NetEscapades.AspNetCore.SecurityHeaders.Infrastructure;
using Velletec.MetaService.Client.Abstractions;
using System;
using WE.Flow.Html.Core.Optional.Helpers;

namespace WE.Flow.Html.Core.Optional.Middleware.CSP
{
    public class HeaderPolicyCollectionSelectorWebModule
    {
        /// <summary>
        /// Holds the shared non-CSP headers; it is only ever copied, so CSP directives added per
        /// domain don't end up in it or in other domains.
        /// </summary>
        private readonly HeaderPolicyCollection _template;

        private readonly RecommendedSecurityHeadersOptions _options;

        /// <summary>
        /// Guards _policies, which many requests read at once and which grows whenever a new valid
        /// domain is first seen.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        /// <summary>
        /// Keyed by domain id; the "*" entry added in the constructor is always present, so the
        /// _policies["*"] lookups below cannot miss.
        /// </summary>
        private readonly Dictionary<string, IReadOnlyHeaderPolicyCollection> _policies = [];

        private readonly IConfigurationManager _configurationManager;

        public HeaderPolicyCollectionSelectorWebModule(RecommendedSecurityHeadersOptions options, IConfigurationManager configurationManager)
        {
            _options = options;
            _configurationManager = configurationManager;

            // The template must exist before CreatePolicyFor runs, because that method copies it.
            _template = CreateTemplate();
            _policies.Add("*", CreatePolicyFor("*"));
        }

        private static HeaderPolicyCollection CreateTemplate()
        {
            var template = new HeaderPolicyCollection();
            template.AddContentTypeOptionsNoSniff()
                .AddStrictTransportSecurityMaxAge()
                .AddReferrerPolicyStrictOriginWhenCrossOrigin()
                .RemoveServerHeader()
                .AddCrossOriginOpenerPolicy(x => x.SameOrigin())
                .AddCrossOriginEmbedderPolicy(builder => builder.Credentialless()) // CORP and COEP might block loading resources 
                .AddCrossOriginResourcePolicy(builder => builder.SameSite());        // depending on their source, CSP is a better choice for this
            return template;
        }

        /// <summary>
        /// Uses double-checked locking: a read-locked cache lookup, then validation and policy
        /// building with no lock held so slow configuration calls don't block other requests, then
        /// a write-locked insert.
        /// </summary>
        public IReadOnlyHeaderPolicyCollection GetPolicy(string domainId)
        {
            _lock.EnterReadLock();
            try
            {
                if (string.IsNullOrEmpty(domainId))
                {
                    return _policies["*"];
                }

                if (_policies.TryGetValue(domainId, out var result))
                {
                    return result;
                }
            }
            finally
            {
                _lock.ExitReadLock();
            }

            // Unknown ids are not cached, so each request with such an id repeats this
            // configuration check before getting the "*" policy.
            if (!DomainHelperLite.IsValidDomain(domainId, _configurationManager))
            {
                _lock.EnterReadLock();
                try
                {
                    return _policies["*"];
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }

            var policy = CreatePolicyFor(domainId);

            _lock.EnterWriteLock();
            try
            {
                // Another request may have stored the same domain while no lock was held; the
                // first stored policy wins and this one is dropped, so every caller for a domain
                // gets the same instance.
                if (_policies.TryGetValue(domainId, out var result))
                {
                    return result;
                }

                _policies.Add(domainId, policy);
                return policy;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Each call builds a new, uncached collection: it copies the template and gets a reader
        /// for domainId from the configuration manager.
        /// </summary>
        public IReadOnlyHeaderPolicyCollection CreatePolicyFor(string domainId)
        {
            var collection = _template.Copy();
            var configurationReader = _configurationManager.GetReader(domainId);
            // The second argument, ReportOnly, makes the library send the policy as the
            // report-only header, so violations are reported instead of blocked.
            collection.AddContentSecurityPolicy(builder =>
            {
                // Works on copies of the items so that added overrides and resolved addresses
                // don't pile up in the shared options across domains.
                var allowedUrls = _options.AllowedUrls.Select(a => new CSPAllowedUrl { Target = a.Target, Url = a.Url }).ToList();
                allowedUrls.ForEach(a =>
                {
                    // NOTE: Urls might reference dynamically changeable values in which case we have to evaluate them here
                    if (a.Url.StartsWith("mak://", StringComparison.OrdinalIgnoreCase))
                    {
                        // Resolves the configured URL for this domain synchronously, because the
                        // builder callback cannot await. It assigns to this domain's copy of the
                        // CSPAllowedUrl object.
                        a.Url = configurationReader.GetUriAsync(a.Url).GetAwaiter().GetResult().ToString();
                    }
                });

                if (!string.IsNullOrEmpty(_options.UrlWhitelistKey))
                {
                    var overrides = configurationReader.Get<CSPOverride>(_options.UrlWhitelistKey);
                    if (overrides != null && overrides.AllowedUrls.Count > 0)
                    {
                        allowedUrls.AddRange(overrides.AllowedUrls);
                    }
                }

                //------------Security compliant need by FR "https://www.zaproxy.org/docs/alerts/10055/" ------//
                var ctxBaseUri = builder.AddBaseUri().Self();
                // base-uri, default-src, style-src, frame-ancestors and form-action are always
                // emitted with 'self' plus any matching entries. Each other directive appears only
                // when at least one entry targets it, and where it is absent, browsers apply
                // default-src to that fetch type. base-uri, frame-ancestors and form-action have
                // no such fallback.
                allowedUrls.Where(a => a.Target == CSPTarget.BaseUri).ToList().ForEach(a => ctxBaseUri.From(a.Url));

                var ctx_default_src = builder.AddDefaultSrc().Self();
                allowedUrls.Where(a => a.Target == CSPTarget.Default).ToList().ForEach(a => ctx_default_src.From(a.Url));

                // script-src also appears when unsafe-eval is requested with no ScriptSrc entries,
                // giving 'self' 'unsafe-eval'. Example: one ScriptSrc entry U with the flag off
                // gives script-src 'self' U.
                if (HasExtraUrlsForTarget(allowedUrls, CSPTarget.ScriptSrc) || _options.AddScriptSrcUnsafeEval)
                {
                    var ctxScriptSrc = builder.AddScriptSrc()
                        .Self();

                    if (_options.AddScriptSrcUnsafeEval)
                    {
                        // add unsafe eval for vue.js to work in dev/test
                        ctxScriptSrc.UnsafeEval();
                    }

                    allowedUrls.Where(a => a.Target == CSPTarget.ScriptSrc).ToList().ForEach(a => ctxScriptSrc.From(a.Url));
                }

                // Same pattern for script-src-elem with the unsafe-inline option; browsers use it
                // for script elements ahead of script-src.
                if (HasExtraUrlsForTarget(allowedUrls, CSPTarget.ScriptSrcElem) || _options.AddScriptSrcElemUnsafeInline)
                {
                    var ctxScriptSrcElem = builder.AddScriptSrcElem()
                        .Self();

                    if (_options.AddScriptSrcElemUnsafeInline)
                    {
                        ctxScriptSrcElem.UnsafeInline();
                    }

                    allowedUrls.Where(a => a.Target == CSPTarget.ScriptSrcElem).ToList().ForEach(a => ctxScriptSrcElem.From(a.Url));
                }

                if (HasExtraUrlsForTarget(allowedUrls, CSPTarget.ScriptSrcAttr))
                {
                    var ctxScriptAttr = builder.AddScriptSrcAttr()
                        .Self();
                    allowedUrls.Where(a => a.Target == CSPTarget.ScriptSrcAttr).ToList().ForEach(a => ctxScriptAttr.From(a.Url));
                }

                // NOTE: we are allowing all styles that are defined within the page
                //   this does require us to use CSS within the Javascript files and not use the NET .CSS files directly
                //   due to the fact that .CSS files get auto-generated, the hash value would register each time anyone changes the hash which is problematic
                //   However, the security issues are still covered because we do ensure the CSS src does not come in. 
                var ctxStyleSrc = builder.AddStyleSrc().Self()
                    .UnsafeInline(); // is required by Vis.JS and Vue.JS apps. can not be replaced with a nonce as long as vis doesn't provide that option)
                allowedUrls.Where(a => a.Target == CSPTarget.StyleSrc).ToList().ForEach(a => ctxStyleSrc.From(a.Url));

                if (HasExtraUrlsForTarget(allowedUrls, CSPTarget.StyleSrcAttr))
                {
                    var ctxStyleAttr = builder.AddStyleSrcAttr().Self();
                    allowedUrls.Where(a => a.Target == CSPTarget.StyleSrcAttr).ToList().ForEach(a => ctxStyleAttr.From(a.Url));
                }

                if (HasExtraUrlsForTarget(allowedUrls, CSPTarget.StyleSrcElem))
                {
                    var ctxStyleSrcElem = builder.AddStyleSrcElem().Self();
                    allowedUrls.Where(a => a.Target == CSPTarget.StyleSrcElem).ToList().ForEach(a => ctxStyleSrcElem.From(a.Url));
                }

                // Limits which origins may embed these pages in frames to the same origin plus
                // FrameAncestors entries.
                var ctxframe_ancestors = builder.AddFrameAncestors().Self();
                allowedUrls.Where(a => a.Target == CSPTarget.FrameAncestors).ToList().ForEach(a => ctxframe_ancestors.From(a.Url));

                if (HasExtraUrlsForTarget(allowedUrls, CSPTarget.FrameSrc))
                {
                    var ctxFrameSrc = builder.AddFrameSrc().Self();
                    allowedUrls.Where(a => a.Target == CSPTarget.FrameSrc).ToList().ForEach(a => ctxFrameSrc.From(a.Url));
                }

                // Form submissions are limited to the same origin plus FormAction entries.
                var ctxform_action = builder.AddFormAction().Self();
                allowedUrls.Where(a => a.Target == CSPTarget.FormAction).ToList().ForEach(a => ctxform_action.From(a.Url));

                if (HasExtraUrlsForTarget(allowedUrls, CSPTarget.FontSrc))
                {
                    var ctxFontSrc = builder.AddFontSrc().Self();
                    allowedUrls.Where(a => a.Target == CSPTarget.FontSrc).ToList().ForEach(a => ctxFontSrc.From(a.Url));
                }

                if (HasExtraUrlsForTarget(allowedUrls, CSPTarget.ImgSrc))
                {
                    var ctximg_src = builder.AddImgSrc().Self();
                    allowedUrls.Where(a => a.Target == CSPTarget.ImgSrc).ToList().ForEach(a => ctximg_src.From(a.Url));
                }

                if (HasExtraUrlsForTarget(allowedUrls, CSPTarget.ConnectSrc))
                {
                    var ctxconnect_src = builder.AddConnectSrc().Self();
                    allowedUrls.Where(a => a.Target == CSPTarget.ConnectSrc).ToList().ForEach(a => ctxconnect_src.From(a.Url));
                }

                if (HasExtraUrlsForTarget(allowedUrls, CSPTarget.ObjectSrc))
                {
                    var ctxObjectSrc = builder.AddObjectSrc().Self();
                    allowedUrls.Where(a => a.Target == CSPTarget.ObjectSrc).ToList().ForEach(a => ctxObjectSrc.From(a.Url));
                }

                if (HasExtraUrlsForTarget(allowedUrls, CSPTarget.MediaSrc))
                {
                    var ctxMediaSrc = builder.AddMediaSrc().Self();
                    allowedUrls.Where(a => a.Target == CSPTarget.MediaSrc).ToList().ForEach(a => ctxMediaSrc.From(a.Url));
                }

            }, _options.ReportOnly);

            return collection;
        }

        /// <summary>
        /// True when at least one entry, configured or override, targets the directive; this
        /// decides whether an optional directive is emitted at all.
        /// </summary>
        private static bool HasExtraUrlsForTarget(List<CSPAllowedUrl> urls, CSPTarget target)
        {
            return urls.Any(u => u.Target == target);
        }
    }
}
