/*
 * Collects everything one web module declares: lists for the seven component manifest kinds, plus
 * meta configs, script paths, roles, tests, test suites, command scripts and license bundles,
 * together with module-wide flags and strings. Each list lives in a private readonly field created
 * by the constructor and is exposed only as IEnumerable. Callers grow a list through the Add and
 * AddRange overloads, which are chosen by argument type, and shrink the manifest lists only
 * through RemoveManifests. The impersonated user is the one single-valued member; it is replaced,
 * not appended. Nothing is deduplicated or validated on the way in.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WE.Flow.Html.Contracts.Manifests.Components;

namespace WE.Flow.Html.Contracts.Manifests
{
    public class WebModuleManifest
    {
        /// <summary>
        /// Every list and the impersonated user are created here, so every getter returns a
        /// non-null value from the start and the Add methods never meet a null field. CssUrls also
        /// starts as an empty list, but it stays publicly settable and can later be set to null.
        /// </summary>
        public WebModuleManifest()
        {
            _scriptPathConfigs = new List<ScriptPathConfig>();
            _componentManifests = new List<ComponentManifest>();
            _contextManifests = new List<WorkingContextManifest>();
            _menuManifests = new List<MenuManifest>();
            _dialogManifests = new List<DialogManifest>();
            _externalComponentManifests = new List<ExternalComponentManifest>();
            _sideTabManifest = new List<SideTabManifest>();
            _metaConfigs = new List<JObject>();
            _moduleRoles = new List<ModuleRole>();
            _testSuites = new List<TestSuiteManifest>();
            _tests = new List<TestManifest>();
            _commandScripts = new List<CommandManifest>();
            CssUrls = new List<string>();
            _userContextTabManifests = new List<UserContextTabManifest>();
            _licenseBundles = new List<LicenseBundle>();
            _impersonatedUser = new ImpersonatedUser();
        }

        #region fields
        /// <summary>
        /// readonly fixes which list instance each field holds, not what the list contains. Only
        /// _impersonatedUser can be swapped, through Add(ImpersonatedUser).
        /// </summary>
        private readonly List<JObject> _metaConfigs;
        private readonly List<ScriptPathConfig> _scriptPathConfigs;
        private readonly List<ComponentManifest> _componentManifests;
        private readonly List<WorkingContextManifest> _contextManifests;
        private readonly List<MenuManifest> _menuManifests;
        private readonly List<DialogManifest> _dialogManifests;
        private readonly List<ExternalComponentManifest> _externalComponentManifests;
        private readonly List<SideTabManifest> _sideTabManifest;
        private readonly List<ModuleRole> _moduleRoles;
        private readonly List<TestSuiteManifest> _testSuites;
        private readonly List<TestManifest> _tests;
        private readonly List<CommandManifest> _commandScripts;
        private readonly List<UserContextTabManifest> _userContextTabManifests;
        private readonly List<LicenseBundle> _licenseBundles;
        private ImpersonatedUser _impersonatedUser;
        #endregion

        #region properties

        /// <summary>
        /// Each getter hands out the live list typed as IEnumerable, so callers see later additions
        /// and removals. If an Add or RemoveManifests call runs while a caller is enumerating, List
        /// throws InvalidOperationException on the caller's next step.
        /// </summary>
        public IEnumerable<JObject> MetaConfigs
        {
            get { return _metaConfigs; }
        }

        public IEnumerable<ScriptPathConfig> ScriptPathConfigs
        {
            get { return _scriptPathConfigs; }
        }

        public IEnumerable<ComponentManifest> ComponentManifests
        {
            get { return _componentManifests; }
        }

        public IEnumerable<WorkingContextManifest> ContextManifests
        {
            get { return _contextManifests; }
        }

        public IEnumerable<MenuManifest> MenuManifests
        {
            get { return _menuManifests; }
        }

        public IEnumerable<DialogManifest> DialogManifests
        {
            get { return _dialogManifests; }
        }

        public IEnumerable<ExternalComponentManifest> ExternalComponentManifests
        {
            get { return _externalComponentManifests; }
        }

        public IEnumerable<SideTabManifest> SideTabManifest
        {
            get { return _sideTabManifest; }
        }

        public IEnumerable<ModuleRole> ModuleRoles
        {
            get { return _moduleRoles; }
        }

        public IEnumerable<TestSuiteManifest> TestSuites
        {
            get { return _testSuites; }
        }

        public IEnumerable<TestManifest> Tests
        {
            get { return _tests; }
        }

        public IEnumerable<CommandManifest> CommandScripts
        {
            get { return _commandScripts; }
        }

        public IEnumerable<UserContextTabManifest> UserContextTabManifests
        {
            get { return _userContextTabManifests; }
        }

        /// <summary>
        /// It starts as an empty ImpersonatedUser whose PersonId and Name are null. It stays
        /// non-null unless Add(ImpersonatedUser) is passed null.
        /// </summary>
        public ImpersonatedUser ImpersonatedUser
        {
            get { return _impersonatedUser; }
        }

        public IEnumerable<LicenseBundle> LicenseBundles => _licenseBundles;

        public bool AllowResizeComponents { get; set; }

        public bool IsRoleSelectionExclusive { get; set; }

        public bool ShowMenuDetails { get; set; }

        public string AuthorizationManager { get; set; }

        public IEnumerable<string> CssUrls { get; set; }

        public string ScriptBundle { get; set; }

        public bool IsTeamContextOption { get; set; }

        public string CacheBuster { get; set; }
        public string ModuleDescription { get; set; }
        public bool LoadEvenIfEmpty { get; set; }
        #endregion


        #region methods

        /// <summary>
        /// Each Add overload appends to the list that matches its argument type, with overload
        /// resolution picking the list. A typed null is stored as an entry rather than rejected,
        /// and a duplicate is stored again.
        /// </summary>
        public void Add(JObject metaConfig)
        {
            _metaConfigs.Add(metaConfig);
        }

        public void Add(ScriptPathConfig config)
        {
            _scriptPathConfigs.Add(config);
        }

        public void Add(ComponentManifest manifest)
        {
            _componentManifests.Add(manifest);
        }

        public void Add(WorkingContextManifest manifest)
        {
            _contextManifests.Add(manifest);
        }

        public void Add(MenuManifest manifest)
        {
            _menuManifests.Add(manifest);
        }

        public void Add(DialogManifest manifest)
        {
            _dialogManifests.Add(manifest);
        }

        public void Add(ExternalComponentManifest manifest)
        {
            _externalComponentManifests.Add(manifest);
        }

        public void Add(SideTabManifest manifest)
        {
            _sideTabManifest.Add(manifest);
        }

        public void Add(ModuleRole role)
        {
            _moduleRoles.Add(role);
        }

        public void Add(TestSuiteManifest testSuite)
        {
            _testSuites.Add(testSuite);
        }

        public void Add(TestManifest test)
        {
            _tests.Add(test);
        }

        public void Add(UserContextTabManifest userContextTabManifest)
        {
            _userContextTabManifests.Add(userContextTabManifest);
        }

        public void Add(CommandManifest commandScript)
        {
            _commandScripts.Add(commandScript);
        }

        public void Add(LicenseBundle licenseBundle)
        {
            _licenseBundles.Add(licenseBundle);
        }

        /// <summary>
        /// Unlike the other overloads, this one replaces instead of appending: a later call
        /// overwrites an earlier one. Null is accepted and leaves the ImpersonatedUser getter
        /// returning null.
        /// </summary>
        public void Add(ImpersonatedUser impersonatedUser)
        {
            _impersonatedUser = impersonatedUser;
        }

        /// <summary>
        /// Each AddRange appends the items in order through List.AddRange and keeps duplicates. A
        /// null sequence throws ArgumentNullException and leaves the list unchanged. There is no
        /// range overload for meta configs or the impersonated user.
        /// </summary>
        public void AddRange(IEnumerable<ScriptPathConfig> configs)
        {
            _scriptPathConfigs.AddRange(configs);
        }

        public void AddRange(IEnumerable<ComponentManifest> manifests)
        {
            _componentManifests.AddRange(manifests);
        }

        public void AddRange(IEnumerable<WorkingContextManifest> manifests)
        {
            _contextManifests.AddRange(manifests);
        }

        public void AddRange(IEnumerable<MenuManifest> manifests)
        {
            _menuManifests.AddRange(manifests);
        }

        public void AddRange(IEnumerable<DialogManifest> manifests)
        {
            _dialogManifests.AddRange(manifests);
        }

        public void AddRange(IEnumerable<ExternalComponentManifest> manifests)
        {
            _externalComponentManifests.AddRange(manifests);
        }

        public void AddRange(IEnumerable<SideTabManifest> manifests)
        {
            _sideTabManifest.AddRange(manifests);
        }

        public void AddRange(IEnumerable<ModuleRole> roles)
        {
            _moduleRoles.AddRange(roles);
        }

        public void AddRange(IEnumerable<TestSuiteManifest> testSuites)
        {
            _testSuites.AddRange(testSuites);
        }

        public void AddRange(IEnumerable<TestManifest> tests)
        {
            _tests.AddRange(tests);
        }

        public void AddRange(IEnumerable<CommandManifest> commandScripts)
        {
            _commandScripts.AddRange(commandScripts);
        }

        public void AddRange(IEnumerable<UserContextTabManifest> tabManifests)
        {
            _userContextTabManifests.AddRange(tabManifests);
        }

        public void AddRange(IEnumerable<LicenseBundle> licenseBundles)
        {
            _licenseBundles.AddRange(licenseBundles);
        }

        /// <summary>
        /// Applies one predicate to all seven component manifest lists. This works because each of
        /// those element types implements IBaseManifest and Predicate is contravariant. Script
        /// paths, roles, tests, suites, command scripts, meta configs and license bundles are left
        /// alone. For example, the filter m =&gt; m.Tags != null &amp;&amp; m.Tags.Contains("x")
        /// drops every manifest of any kind tagged x, while manifests with null Tags survive. If
        /// the filter throws, the lists processed before it have already been pruned.
        /// </summary>
        public void RemoveManifests(Predicate<IBaseManifest> filter)
        {
            _componentManifests.RemoveAll(filter);
            _contextManifests.RemoveAll(filter);
            _menuManifests.RemoveAll(filter);
            _dialogManifests.RemoveAll(filter);
            _externalComponentManifests.RemoveAll(filter);
            _sideTabManifest.RemoveAll(filter);
            _userContextTabManifests.RemoveAll(filter);
        }

        #endregion

        public string InactiveReason { get; set; }
    }
}
