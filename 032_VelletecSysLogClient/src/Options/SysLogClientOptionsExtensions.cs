/*
 * Fluent setters for the client options. Each method throws ArgumentNullException when the options
 * object is null, otherwise changes one setting and returns the same instance so that calls can
 * chain. Value overloads wrap a plain value in a fixed provider, while provider overloads store
 * the given provider unchanged, null included. Target-related calls write into
 * options.SysLoggerTarget. A later call overwrites an earlier one, except that Formatter adds or
 * replaces a single entry and Targets rebuilds the whole list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Velletec.SysLog.Client.Abstractions;
using Velletec.SysLog.Client.Providers;

namespace Velletec.SysLog.Client.Options
{
    public static class SysLogClientOptionsExtensions
    {
        /// <summary>
        /// Wraps the key string in an ApplicationKeyProvider; the string is passed on without a
        /// null check here.
        /// </summary>
        public static SysLogClientOptions ApplicationKey(this SysLogClientOptions options, string applicationKey)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.ApplicationKeyProvider = new ApplicationKeyProvider(applicationKey);
            return options;
        }

        /// <summary>
        /// Stores the given provider as is, so passing null replaces any earlier provider with
        /// null.
        /// </summary>
        public static SysLogClientOptions ApplicationKey(this SysLogClientOptions options, IApplicationKeyProvider provider)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.ApplicationKeyProvider = provider;
            return options;
        }

        /// <summary>
        /// Replaces the default context provider; there is no value overload for context.
        /// </summary>
        public static SysLogClientOptions DefaultContextProvider(this SysLogClientOptions options,
            IDefaultContextProvider provider)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.DefaultContextProvider = provider;
            return options;
        }

        /// <summary>
        /// Wraps the facility value in a DefaultFacilityProvider, replacing any provider set
        /// before.
        /// </summary>
        public static SysLogClientOptions DefaultFacility(this SysLogClientOptions options, SysLogFacility defaultFacility)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.DefaultFacilityProvider = new DefaultFacilityProvider(defaultFacility);
            return options;
        }

        public static SysLogClientOptions DefaultFacility(this SysLogClientOptions options, IDefaultFacilityProvider provider)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.DefaultFacilityProvider = provider;
            return options;
        }

        /// <summary>
        /// Wraps the source string in a DefaultSourceProvider, replacing any earlier source
        /// setting.
        /// </summary>
        public static SysLogClientOptions DefaultSource(this SysLogClientOptions options, string defaultSource)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.DefaultSourceProvider = new DefaultSourceProvider(defaultSource);
            return options;
        }

        public static SysLogClientOptions DefaultSource(this SysLogClientOptions options, IDefaultSourceProvider provider)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.DefaultSourceProvider = provider;
            return options;
        }

        /// <summary>
        /// A null delegate becomes a no-op that returns a completed task, the same as the default.
        /// As a result, this call never stores null.
        /// </summary>
        public static SysLogClientOptions Custom(this SysLogClientOptions options,
            Func<IEnumerable<ISysLoggerItem>, CancellationToken, Task> custom)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLoggerTarget.Custom = custom ?? ((_, _) => Task.CompletedTask);
            return options;
        }

        /// <summary>
        /// Handles null the same way as Custom: null becomes a no-op delegate instead of being
        /// stored.
        /// </summary>
        public static SysLogClientOptions Dropped(this SysLogClientOptions options,
            Func<IEnumerable<ISysLoggerItem>, CancellationToken, Task> dropped)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLoggerTarget.Dropped = dropped ?? ((_, _) => Task.CompletedTask);
            return options;
        }

        /// <summary>
        /// Stores the fallback target as given; SysLoggerTargetOptions starts with EventLog.
        /// </summary>
        public static SysLogClientOptions FallbackTo(this SysLogClientOptions options, SysLoggerTarget target)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLoggerTarget.FallbackTo = target;
            return options;
        }

        /// <summary>
        /// Removes every per-target formatter, including the built-in EventLog, File and Stdout
        /// ones. GetFormatter then returns the fallback formatter for all targets until Formatter
        /// adds entries back.
        /// </summary>
        public static SysLogClientOptions ClearFormatters(this SysLogClientOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLoggerTarget.Formatters.Clear();
            return options;
        }

        /// <summary>
        /// Unlike the provider setters, this rejects a null formatter, matching the
        /// FallbackFormatter property setter, so GetFormatter always has a formatter to return.
        /// </summary>
        public static SysLogClientOptions FallbackFormatter(this SysLogClientOptions options,
            ISysLoggerItemFormatter formatter)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (formatter == null)
            {
                throw new ArgumentNullException(nameof(formatter));
            }

            options.SysLoggerTarget.FallbackFormatter = formatter;
            return options;
        }

        /// <summary>
        /// Adds or overwrites the formatter for one target through the dictionary indexer. For
        /// example, Formatter(SysLoggerTarget.Stdout, new SimpleSysLoggerItemFormatter(true))
        /// switches Stdout output to single-line.
        /// </summary>
        public static SysLogClientOptions Formatter(this SysLogClientOptions options, SysLoggerTarget target,
            ISysLoggerItemFormatter formatter)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (formatter == null)
            {
                throw new ArgumentNullException(nameof(formatter));
            }

            options.SysLoggerTarget.Formatters[target] = formatter;
            return options;
        }

        /// <summary>
        /// Replaces the whole target list by clearing it first. Calling Targets() with no arguments
        /// or with a null array therefore leaves the list empty, without the default SysLog entry.
        /// Duplicates are kept in the order given.
        /// </summary>
        public static SysLogClientOptions Targets(this SysLogClientOptions options, params SysLoggerTarget[] targets)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLoggerTarget.Targets.Clear();

            foreach (var target in targets ?? Array.Empty<SysLoggerTarget>())
            {
                options.SysLoggerTarget.Targets.Add(target);
            }

            return options;
        }

        /// <summary>
        /// Turns on asynchronous writing and sets the batch size in one call. The size is stored
        /// without a range check, and the default comes from
        /// AsynchronousOptions.DefaultMaxItemsToWriteAtOnce.
        /// </summary>
        public static SysLogClientOptions WriteAsynchronous(this SysLogClientOptions options, int maxItemsToWriteAtOnce = AsynchronousOptions.DefaultMaxItemsToWriteAtOnce)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLoggerTarget.Asynchronous.Enabled = true;
            options.SysLoggerTarget.Asynchronous.MaxItemsToWriteAtOnce = maxItemsToWriteAtOnce;
            return options;
        }

        /// <summary>
        /// Clears only the Enabled flag, so the batch size keeps its last value. A later
        /// WriteAsynchronous call without arguments sets the batch size back to the default.
        /// </summary>
        public static SysLogClientOptions WriteSynchronous(this SysLogClientOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLoggerTarget.Asynchronous.Enabled = false;
            return options;
        }

        /// <summary>
        /// Wraps a fixed level in a SysLogLevelProvider, replacing any earlier level provider.
        /// </summary>
        public static SysLogClientOptions SysLogLevel(this SysLogClientOptions options, SysLogLevel logLevel)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLogLevelProvider = new SysLogLevelProvider(logLevel);
            return options;
        }

        public static SysLogClientOptions SysLogLevel(this SysLogClientOptions options,
            ISysLogLevelProvider provider)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLogLevelProvider = provider;
            return options;
        }

        /// <summary>
        /// Both the string and the Uri overloads wrap the address in a SysLogUriProvider; no
        /// parsing happens here, because the string goes straight to that constructor.
        /// </summary>
        public static SysLogClientOptions SysLogUri(this SysLogClientOptions options, string uriString)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLogUriProvider = new SysLogUriProvider(uriString);
            return options;
        }

        public static SysLogClientOptions SysLogUri(this SysLogClientOptions options, Uri uri)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLogUriProvider = new SysLogUriProvider(uri);
            return options;
        }

        public static SysLogClientOptions SysLogUri(this SysLogClientOptions options,
            ISysLogUriProvider provider)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.SysLogUriProvider = provider;
            return options;
        }

        /// <summary>
        /// Sets both unit-testing fields together. The default target, Custom, matches
        /// UnitTestingOptions.DefaultTarget, and calling again overwrites the target.
        /// </summary>
        public static SysLogClientOptions UseInUnitTesting(this SysLogClientOptions options, SysLoggerTarget target = SysLoggerTarget.Custom)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            options.UnitTesting.Enabled = true;
            options.UnitTesting.Target = target;
            return options;
        }
    }
}
