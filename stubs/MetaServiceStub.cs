// Stands in for the Velletec meta service (the configuration service every library reads its settings
// from), under the prefix /meta; the client's MetaServiceUri is {stubs}/meta/. Serves what
// 021 Sources/MetaServiceSource.cs calls (JSON in PascalCase, enums as numbers; any non-2xx makes the
// client throw, so "nothing found" is 200 with []):
//   GET  api/configuration/domains      -> [{DomainId, DomainName, DomainDescription, CssDomain}] (not "*")
//   GET  api/configuration/tiny-values?Domain=&Key=&UiCulture=&Levels=&OnlySpecifiedDomain=
//        -> [{Key, Value, Type, State}] of that one domain only (the client merges "*" itself);
//           Key exact, or "K.*" for the descendants of K down to Levels+1 levels below K
//   GET  api/configuration/bulk-values?Key=&UiCulture=&Levels= -> [{Domain, ConfigurationValues:[...]}], every domain and "*"
//   POST api/administration/keys        [{Item:{Key, Type, Binding, HasCulture, ValueRealm, ...}, State}] -> same entries + Result
//   POST api/configuration/change-set   {Domain, ConfigurationValues:[{Item:{Key, Value, Type, State, ImportCriteria, ...}, State}]}
//                                       -> the same entries, in the same order, with Result and ResultMessage
//   GET  api/user-configuration?Domain=&ApplicationKey=&Identity=&Key= -> the raw stored string ("" if none)
//   POST api/user-configuration         {Domain, ApplicationKey, Identity, Key, KeyValue}
// Wire codes: Type 0 Undefined, 1 Node, 2 List, 3 String, 4 Int, 5 DateTime, 6 Bool, 7 Html, 8 Password;
// State 0 Hidden, 1 Visible, 2 ReadOnly; change State 1 Detached, 2 Unchanged, 4 Added, 8 Deleted, 16 Modified,
// 32 Validated; Result 0 Unknown, 1 Succeeded, 2 Failed, 3 AlreadyExists, 4 DoesNotExist, 5 DataValidation,
// 6 ReferenceValidation; ImportCriteria 0 AddValue (replace), 1 AddValueOnce (keep an existing value).
// Rules: node items (Type 1, no value) are made for every key part above a stored value; a value is checked
// against its key's type (Int, Bool, DateTime) -> 5; an unknown domain -> 6; adding a key that exists -> 3;
// deleting values always succeeds (a Type 0 delete removes the key and all its descendants). Cultures are
// ignored (one value per key). What clients write is kept in memory only.
//
// DATA FILE stubs/data/meta.json ({stubs} and {cache-port} in values are replaced at start):
//   {
//     "Domains": [ { "DomainId": "1001", "DomainName": "...", "DomainDescription": "...", "CssDomain": "..." } ],
//     "Values": {
//       "*":    { "Some.Key": "text", "Some.Number": 3, "Some.Flag": true,
//                 "Some.Secret": { "Value": "x", "Type": 8, "State": 0 } },
//       "1001": { "Common.Domain.CloudId": "...", "Common.Culture.DefaultCulture": "fi-FI" }
//     }
//   }
//   "*" is the system domain: its values are read by every domain that has no own value for the key.
//   A value is a string (Type 3), an integer (Type 4), true/false (Type 6), or an object {Value, Type, State}
//   (State defaults to 1 Visible). Every key found in the file also counts as a defined key. Lists are keys
//   "X.1.Name", "X.2.Name" (or "X.{identity}.Name"); addresses are "Public.Address.{name}" (read as mak://{name}).
//   A domain reads Common.Domain.CloudId (CloudDomainId) and Common.Culture.DefaultCulture (DefaultCulture);
//   "*" must keep Common.Culture.DefaultCulture.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs;

public static class MetaServiceStub
{
    private const string SystemDomainId = "*";

    private static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true };

    public static void Map(WebApplication app, StubData data)
    {
        var store = Store.Load(data.Read("meta.json"));
        var g = app.MapGroup("/meta");

        g.MapGet("api/configuration/domains", () => Results.Json(store.ListDomains(), Json));

        g.MapGet("api/configuration/tiny-values", (string? domain, string? key, string? levels) =>
            Results.Json(store.Find(domain ?? SystemDomainId, key, ParseLevels(levels)), Json));

        g.MapGet("api/configuration/bulk-values", (string? key, string? levels) =>
            Results.Json(store.DomainIds().Select(d => new { Domain = d, ConfigurationValues = store.Find(d, key, ParseLevels(levels)) }), Json));

        g.MapPost("api/administration/keys", async (HttpRequest request) =>
        {
            if (await JsonNode.ParseAsync(request.Body) is not JsonArray entries)
            {
                return Results.BadRequest("expected a JSON array of key entries");
            }

            foreach (var entry in entries.OfType<JsonObject>())
            {
                store.ChangeKey(entry);
            }

            return Results.Json(entries, Json);
        });

        g.MapPost("api/configuration/change-set", async (HttpRequest request) =>
        {
            var body = await JsonNode.ParseAsync(request.Body) as JsonObject;
            if (body?["ConfigurationValues"] is not JsonArray entries)
            {
                return Results.BadRequest("expected {Domain, ConfigurationValues:[...]}");
            }

            var domain = body["Domain"]?.GetValue<string>() ?? SystemDomainId;
            foreach (var entry in entries.OfType<JsonObject>())
            {
                store.ChangeValue(domain, entry);
            }

            return Results.Json(entries, Json);
        });

        g.MapGet("api/user-configuration", (string? domain, string? applicationKey, string? identity, string? key) =>
            Results.Text(store.GetUserValue(domain, applicationKey, identity, key), "text/plain"));

        g.MapPost("api/user-configuration", async (HttpRequest request) =>
        {
            var body = await JsonSerializer.DeserializeAsync<UserValue>(request.Body, Json);
            if (body is null || string.IsNullOrEmpty(body.Key))
            {
                return Results.BadRequest("expected {Domain, ApplicationKey, Identity, Key, KeyValue}");
            }

            store.SetUserValue(body);
            return Results.Ok();
        });
    }

    // Levels may be int.MaxValue ("all"); a missing or bad value means 0.
    private static long ParseLevels(string? levels) => long.TryParse(levels, out var n) && n > 0 ? n : 0;

    private sealed record DomainInfo(string DomainId, string? DomainName, string? DomainDescription, string? CssDomain);

    private sealed record Item(string Key, string? Value, int Type, int State);

    private sealed record UserValue(string? Domain, string? ApplicationKey, string? Identity, string? Key, string? KeyValue);

    /// <summary>The meta service's data: domains, key types, values per domain and user settings.</summary>
    private sealed class Store
    {
        private static readonly StringComparer Ids = StringComparer.OrdinalIgnoreCase;

        private readonly object _sync = new();
        private readonly List<DomainInfo> _domains = [];
        private readonly Dictionary<string, int> _keyTypes = new(Ids);
        private readonly Dictionary<string, Dictionary<string, Item>> _values = new(Ids);
        private readonly Dictionary<string, string> _userValues = new(Ids);

        public static Store Load(string json)
        {
            var store = new Store();
            var root = JsonNode.Parse(json)!.AsObject();
            foreach (var domain in root["Domains"]?.AsArray() ?? [])
            {
                store._domains.Add(domain.Deserialize<DomainInfo>(Json)!);
            }

            store._values[SystemDomainId] = new(Ids);
            foreach (var (domainId, values) in root["Values"]?.AsObject() ?? [])
            {
                var domainValues = store.DomainValues(domainId, create: true)!;
                foreach (var (key, node) in values?.AsObject() ?? [])
                {
                    var value = ToValue(key, node);
                    domainValues[key] = value;
                    store._keyTypes.TryAdd(key, value.Type);
                }
            }

            return store;
        }

        public IEnumerable<DomainInfo> ListDomains()
        {
            lock (_sync) return _domains.ToList();
        }

        public IEnumerable<string> DomainIds()
        {
            lock (_sync) return _values.Keys.Union(_domains.Select(d => d.DomainId), Ids).ToList();
        }

        /// <summary>The values of one domain for an exact key or "K.*" (descendants down to levels+1 below K), node items included.</summary>
        public IEnumerable<Item> Find(string domainId, string? key, long levels)
        {
            if (string.IsNullOrEmpty(key)) return [];
            lock (_sync)
            {
                var all = WithNodes(DomainValues(domainId, create: false));
                if (!key.EndsWith(".*", StringComparison.Ordinal))
                {
                    return all.TryGetValue(key, out var exact) ? [exact] : [];
                }

                var parent = key[..^2];
                var maxLevel = Level(parent) + levels + 1;
                return all.Values
                    .Where(v => v.Key.StartsWith(parent + ".", StringComparison.OrdinalIgnoreCase) && Level(v.Key) <= maxLevel)
                    .OrderBy(v => v.Key, Ids)
                    .ToList();
            }
        }

        /// <summary>Applies one key entry {Item:{Key, Type, ...}, State} and fills in its Result.</summary>
        public void ChangeKey(JsonObject entry)
        {
            var key = entry["Item"]?["Key"]?.GetValue<string>();
            var type = entry["Item"]?["Type"]?.GetValue<int>() ?? 3;
            var state = entry["State"]?.GetValue<int>() ?? 0;
            lock (_sync)
            {
                if (string.IsNullOrEmpty(key))
                {
                    SetResult(entry, 5, "The key cannot be empty.");
                    return;
                }

                var exists = _keyTypes.ContainsKey(key);
                switch (state)
                {
                    case 4 when exists:
                        SetResult(entry, 3, $"The key '{key}' already exists.");
                        break;
                    case 4:
                        _keyTypes[key] = type;
                        SetResult(entry, 1, "Key added.");
                        break;
                    case 16 or 8 when !exists:
                        SetResult(entry, 4, $"The key '{key}' does not exist.");
                        break;
                    case 16:
                        _keyTypes[key] = type;
                        SetResult(entry, 1, "Key changed.");
                        break;
                    case 8:
                        // Removing a key removes its values and those of its descendants in every domain.
                        foreach (var k in _keyTypes.Keys.Where(k => IsSelfOrDescendant(k, key)).ToList()) _keyTypes.Remove(k);
                        foreach (var values in _values.Values) RemoveSubtree(values, key);
                        SetResult(entry, 1, "Key deleted.");
                        break;
                    default:
                        SetResult(entry, 1, "No change.");
                        break;
                }
            }
        }

        /// <summary>Applies one value entry {Item:{Key, Value, Type, State, ImportCriteria}, State} of a domain and fills in its Result.</summary>
        public void ChangeValue(string domainId, JsonObject entry)
        {
            var item = entry["Item"] as JsonObject;
            var key = item?["Key"]?.GetValue<string>();
            var text = item?["Value"]?.GetValue<string>();
            var type = item?["Type"]?.GetValue<int>() ?? 3;
            var visibility = item?["State"]?.GetValue<int>() ?? 1;
            var keepExisting = item?["ImportCriteria"]?.GetValue<int>() == 1;
            var state = entry["State"]?.GetValue<int>() ?? 0;
            lock (_sync)
            {
                var values = DomainValues(domainId, create: false);
                if (values is null)
                {
                    SetResult(entry, 6, $"The domain '{domainId}' does not exist.");
                    return;
                }

                if (string.IsNullOrEmpty(key))
                {
                    SetResult(entry, 5, "The key cannot be empty.");
                    return;
                }

                switch (state)
                {
                    case 4 or 16:
                        var keyType = _keyTypes.TryGetValue(key, out var t) ? t : type;
                        if (!IsValid(keyType, text))
                        {
                            SetResult(entry, 5, $"The value '{text}' is not valid for the type {keyType} of '{key}'.");
                            return;
                        }

                        if (keepExisting && values.ContainsKey(key))
                        {
                            SetResult(entry, 1, "Existing value kept.");
                            return;
                        }

                        values[key] = new Item(key, text, keyType, visibility);
                        SetResult(entry, 1, "Value saved.");
                        break;
                    case 8:
                        // Type 0 (the client's "remove values" entry) removes the whole subtree.
                        var removed = type == 0 ? RemoveSubtree(values, key) : values.Remove(key) ? 1 : 0;
                        SetResult(entry, 1, removed > 0 ? "Value deleted." : "Nothing to delete.");
                        break;
                    default:
                        SetResult(entry, 1, "No change.");
                        break;
                }
            }
        }

        public string GetUserValue(string? domain, string? applicationKey, string? identity, string? key)
        {
            lock (_sync) return _userValues.TryGetValue(UserKey(domain, applicationKey, identity, key), out var v) ? v : string.Empty;
        }

        public void SetUserValue(UserValue value)
        {
            lock (_sync) _userValues[UserKey(value.Domain, value.ApplicationKey, value.Identity, value.Key)] = value.KeyValue ?? string.Empty;
        }

        private Dictionary<string, Item>? DomainValues(string domainId, bool create)
        {
            if (_values.TryGetValue(domainId, out var values)) return values;
            if (!create && !_domains.Any(d => Ids.Equals(d.DomainId, domainId))) return null;
            return _values[domainId] = new(Ids);
        }

        // The stored values plus a node item (Type 1, no value) for every key part above them.
        private static Dictionary<string, Item> WithNodes(Dictionary<string, Item>? values)
        {
            var all = new Dictionary<string, Item>(values ?? [], Ids);
            foreach (var key in (values ?? []).Keys)
            {
                for (var i = key.LastIndexOf('.'); i > 0; i = key.LastIndexOf('.', i - 1))
                {
                    all.TryAdd(key[..i], new Item(key[..i], null, 1, 1));
                }
            }

            return all;
        }

        private static int RemoveSubtree(Dictionary<string, Item> values, string key)
        {
            var keys = values.Keys.Where(k => IsSelfOrDescendant(k, key)).ToList();
            keys.ForEach(k => values.Remove(k));
            return keys.Count;
        }

        private static bool IsValid(int type, string? text) => type switch
        {
            4 => long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _),
            5 => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out _),
            6 => bool.TryParse(text, out _) || text is "0" or "1",
            _ => true,
        };

        private static Item ToValue(string key, JsonNode? node) => node switch
        {
            JsonObject o => new Item(key, o["Value"]?.ToString(), o["Type"]?.GetValue<int>() ?? 3, o["State"]?.GetValue<int>() ?? 1),
            JsonValue v when v.GetValueKind() is JsonValueKind.True or JsonValueKind.False => new Item(key, v.GetValue<bool>() ? "true" : "false", 6, 1),
            JsonValue v when v.GetValueKind() is JsonValueKind.Number => new Item(key, v.ToString(), v.TryGetValue<long>(out _) ? 4 : 3, 1),
            null => new Item(key, null, 3, 1),
            _ => new Item(key, node.GetValue<string>(), 3, 1),
        };

        private static void SetResult(JsonObject entry, int result, string message)
        {
            entry["Result"] = result;
            entry["ResultMessage"] = message;
        }

        private static bool IsSelfOrDescendant(string key, string ancestor) =>
            Ids.Equals(key, ancestor) || key.StartsWith(ancestor + ".", StringComparison.OrdinalIgnoreCase);

        private static int Level(string key) => key.Split('.').Length;

        private static string UserKey(string? domain, string? applicationKey, string? identity, string? key) =>
            string.Join('\u001f', domain, applicationKey, identity, key);
    }
}
