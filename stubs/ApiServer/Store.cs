// Stand-in for the app's backend server (not available here): the in-memory store. Records are
// snake_case JObjects per collection; "_change"/"_created"/"_deleted" are server-only fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixvabex.ApiServer
{
    public class Store
    {
        public readonly object Lock = new object();
        private readonly Dictionary<string, List<JObject>> _collections = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, int> _nextIds = new Dictionary<string, int>();
        private long _seq;

        // The SyncInfo lists, named as the app's SyncInfo properties in snake_case.
        public static readonly string[] SyncLists =
        {
            "profiles", "tests", "organization_protocols", "all_measures", "profile_events", "groups",
            "group_demand_type_preferences", "account_organizations", "org_connects", "mobile_webviews",
            "profile_test_demands", "organization_surveys", "organizations"
        };

        public static readonly string[] InitialLists =
        {
            "organizations", "account_organizations", "groups", "organization_protocols", "profiles"
        };

        public JObject Settings { get; private set; } = new JObject();

        public long Seq => _seq;

        public static JToken Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            // Dates stay strings, so offsets and formats go back out as they came in.
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        /// <summary>
        /// Loads a seed or a saved state. A saved state brings back the change counter and each
        /// record's change numbers, so the apps' sync positions still hold; a record without a
        /// change number (a seed's, or one added by hand), or one changed by hand since it was saved
        /// (it no longer matches its saved fingerprint), is numbered after the counter.
        /// </summary>
        public void Load(string path)
        {
            var data = (JObject)Parse(File.ReadAllText(path));
            _seq = (long?)data["_seq"] ?? 0;
            foreach (var prop in data.Properties())
            {
                if (prop.Name.StartsWith("_"))
                    continue;
                if (prop.Name == "settings")
                    Settings = (JObject)prop.Value;
                else
                    foreach (JObject record in (JArray)prop.Value)
                    {
                        if (record["_saved"] != null && (string)record["_saved"] != Fingerprint(record))
                            record.Remove("_change");
                        record.Remove("_saved");
                        Add(prop.Name, record);
                    }
            }
        }

        public void Save(string path)
        {
            var data = new JObject { ["_seq"] = _seq, ["settings"] = Settings };
            foreach (var collection in _collections)
                data[collection.Key] = new JArray(collection.Value.Select(r =>
                {
                    var saved = (JObject)r.DeepClone();
                    saved["_saved"] = Fingerprint(r);
                    return saved;
                }));
            File.WriteAllText(path, data.ToString());
        }

        /// <summary>What the app gets of a record, hashed: a record edited in the saved file no longer matches it.</summary>
        private static string Fingerprint(JObject record) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Clean(record).ToString(Formatting.None))));

        public List<JObject> All(string collection)
        {
            if (!_collections.TryGetValue(collection, out var list))
                _collections[collection] = list = new List<JObject>();
            return list;
        }

        public static bool IsDeleted(JObject r) => (bool?)r["_deleted"] == true;

        public IEnumerable<JObject> Live(string collection) => All(collection).Where(r => !IsDeleted(r));

        public JObject Find(string collection, int id) => Live(collection).FirstOrDefault(r => (int?)r["id"] == id);

        public int NextId(string collection)
        {
            if (!_nextIds.TryGetValue(collection, out var next))
            {
                // Results live inside their tests, so their ids are counted there.
                var ids = collection == "results"
                    ? All("tests").SelectMany(t => t["test_results"] as JArray ?? new JArray()).Select(r => (int?)r["id"] ?? 0)
                    : All(collection).Select(r => (int?)r["id"] ?? 0);
                next = ids.DefaultIfEmpty(0).Max() + 1;
            }
            _nextIds[collection] = next + 1;
            return next;
        }

        public JObject Add(string collection, JObject record)
        {
            if (((int?)record["id"] ?? 0) == 0)
                record["id"] = NextId(collection);
            else if (_nextIds.TryGetValue(collection, out var next) && next <= (int)record["id"])
                _nextIds[collection] = (int)record["id"] + 1;
            // Fields the app reads that the server derives: a profile's display name and its
            // organizations, a test's organization from its profile.
            if (collection == "profiles")
                DeriveProfile(record);
            if (collection == "tests" && !HasValue(record["organization_id"]))
                record["organization_id"] = Find("profiles", (int?)record["profile_id"] ?? 0)?["organization_id"];
            All(collection).Add(record);
            if (!HasValue(record["_change"]))
                Touch(record);
            record["_created"] ??= record["_change"];
            return record;
        }

        /// <summary>
        /// A profile's display name when it has none, and its organizations when the list is missing
        /// or empty (the app sends an empty one).
        /// </summary>
        public static void DeriveProfile(JObject profile)
        {
            if (!HasValue(profile["name"]))
                profile["name"] = ((string)profile["first_name"] + " " + (string)profile["last_name"]).Trim();
            if (profile["organization_ids"]?.HasValues != true && HasValue(profile["organization_id"]))
                profile["organization_ids"] = new JArray((int)profile["organization_id"]);
        }

        public void Touch(JObject record) => record["_change"] = ++_seq;

        public void Delete(JObject record)
        {
            record["_deleted"] = true;
            Touch(record);
        }

        /// <summary>Copy without the server-only fields and the device's own needs_sync flag, as the app gets it.</summary>
        public static JObject Clean(JObject record)
        {
            var copy = (JObject)record.DeepClone();
            foreach (var p in copy.Properties().Where(p => p.Name.StartsWith("_") || p.Name == "needs_sync").ToList())
                p.Remove();
            return copy;
        }

        public HashSet<int> OrgIds(JObject account) => new HashSet<int>(Live("account_organizations")
            .Where(a => (int?)a["account_id"] == (int)account["id"]).Select(a => (int)a["organization_id"]));

        /// <summary>
        /// A record belongs to the caller through its account (account_* collections), or else its
        /// organization, profile or group, in that order.
        /// </summary>
        public bool InScope(string collection, JObject r, HashSet<int> orgs, int accountId)
        {
            if (r == null)
                return false;
            if (collection.StartsWith("account_"))
                return (string)r["account_id"] == accountId.ToString();
            if (collection == "organizations")
                return orgs.Contains((int)r["id"]);
            if (HasValue(r["organization_id"]))
                return orgs.Contains((int)r["organization_id"]);
            if (HasValue(r["profile_id"]))
                return InScope("profiles", All("profiles").FirstOrDefault(p => (string)p["id"] == (string)r["profile_id"]), orgs, accountId);
            if (HasValue(r["group_id"]))
                return InScope("groups", All("groups").FirstOrDefault(g => (string)g["id"] == (string)r["group_id"]), orgs, accountId);
            return true;
        }

        public static bool HasValue(JToken t) => t != null && t.Type != JTokenType.Null;

        /// <summary>
        /// SyncInfo for the account: everything (is_full_sync) when since is 0, otherwise what
        /// changed after change number since, deleted records marked with sync operation Delete (3).
        /// </summary>
        public JObject SyncInfo(JObject account, long since, bool initial)
        {
            var orgs = OrgIds(account);
            var accountId = (int)account["id"];
            var full = since <= 0 || since > _seq;
            var info = new JObject();
            foreach (var name in initial ? InitialLists : SyncLists)
                info[name] = new JArray(Changes(name, since, full, orgs, accountId));

            var accountProfile = Changes("account_profiles", since, full, orgs, accountId).FirstOrDefault();
            if (accountProfile != null)
                info["account_profile"] = accountProfile;
            info["account"] = new JObject
            {
                ["id"] = account["id"], ["email"] = account["email"], ["phone_number"] = account["phone_number"],
                ["first_name"] = account["first_name"], ["last_name"] = account["last_name"]
            };
            info["is_full_sync"] = full;
            info["is_initial_login_data"] = initial;
            // The initial login data carries no validation id, so the first real sync is still full.
            if (!initial)
                info["sync_validation_id"] = _seq.ToString();
            info["last_synced_on"] = DateTime.UtcNow.ToString("o");
            return info;
        }

        private IEnumerable<JObject> Changes(string name, long since, bool full, HashSet<int> orgs, int accountId)
        {
            foreach (var r in All(name).ToList())
            {
                if (full ? IsDeleted(r) : (long)r["_change"] <= since)
                    continue;
                if (!InScope(name, r, orgs, accountId))
                    continue;
                var op = IsDeleted(r) ? 3 : full || (long)r["_created"] > since ? 1 : 2;
                var copy = Clean(r);
                copy["sync_operation"] = op;
                copy["sync_operation_id"] = op;
                yield return copy;
            }
        }
    }
}
