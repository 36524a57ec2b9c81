/*
 * Builds a module manifest from components, a menu, a script path and a role. It then prunes every
 * manifest tagged "hidden" and round-trips what remains through Newtonsoft JSON.
 */
using Newtonsoft.Json;
using WE.Flow.Html.Contracts.Manifests;
using WE.Flow.Html.Contracts.Manifests.Components;

namespace BackEnd.Tests.Operational;

public class ManifestTests
{
    [Fact]
    public void Manifest_is_built_pruned_and_round_trips_through_newtonsoft()
    {
        var manifest = new WebModuleManifest { ModuleDescription = "orders" };
        manifest.Add(new ComponentManifest { Id = "keep", Name = "Keep", Tags = new List<string> { "a" } });
        manifest.AddRange(new[]
        {
            new ComponentManifest { Id = "drop", Name = "Drop", Tags = new List<string> { "hidden" } },
        });
        manifest.Add(new MenuManifest { Id = "menu", Name = "Menu", Tags = new List<string> { "hidden" } });
        manifest.Add(new ScriptPathConfig("app", "/dist/app.js"));
        manifest.Add(new ModuleRole { Id = "r1", Name = "Reader", IsEnabled = true });

        // The null check covers manifests whose Tags were never set. "drop" and "menu" are
        // removed, while "keep" stays.
        manifest.RemoveManifests(m => m.Tags != null && m.Tags.Contains("hidden"));

        Assert.Equal(new[] { "keep" }, manifest.ComponentManifests.Select(c => c.Id));
        Assert.Empty(manifest.MenuManifests);
        Assert.Single(manifest.ScriptPathConfigs); // not an IBaseManifest: left untouched

        // Only the pruned manifest is serialized, so the deserialized copy holds just "keep" among
        // its components.
        var json = JsonConvert.SerializeObject(manifest);
        var back = JsonConvert.DeserializeObject<WebModuleManifest>(json)!;

        Assert.Equal("orders", back.ModuleDescription);
        Assert.Equal("Keep", Assert.Single(back.ComponentManifests).Name);
        Assert.Equal("/dist/app.js", Assert.Single(back.ScriptPathConfigs).Path);
        Assert.True(Assert.Single(back.ModuleRoles).IsEnabled);
    }
}
