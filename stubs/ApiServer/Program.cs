// Stand-in for the app's backend server (not available here): the routes ApiService, ApiAuthenticationService
// and the view models call, answered from the in-memory Store. Bodies and success answers are snake_case
// JSON; errors are { "message": ... } with 400/401/404, a forced logout is 403 with a ForceLogoutReason header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixvabex.ApiServer
{
    public enum Access
    {
        None,
        Optional,
        Required
    }

    public class Ctx
    {
        public HttpContext Http;
        public JToken Body;
        public JObject Account;
        public JObject Device;
        public HashSet<int> Orgs = new HashSet<int>();

        private JObject _obj;

        public JObject Obj => _obj ??= Body as JObject ?? new JObject();
        public int AccountId => (int?)Account?["id"] ?? 0;
        public int Id(string name) => int.TryParse((string)Http.Request.RouteValues[name], out var v) ? v : 0;
    }

    public static class Program
    {
        private static readonly Store S = new Store();
        private static WebApplication _app;

        public static void Main(string[] args)
        {
            var seedAt = Array.IndexOf(args, "--seed");
            var seed = seedAt >= 0 && seedAt + 1 < args.Length ? args[seedAt + 1] : Path.Combine(AppContext.BaseDirectory, "seed.json");
            // --state FILE: the data is loaded from FILE when it exists and written back there on
            // shutdown, so sign-ins, records and their change numbers (the apps' sync positions)
            // outlive a restart.
            var stateAt = Array.IndexOf(args, "--state");
            var state = stateAt >= 0 && stateAt + 1 < args.Length ? args[stateAt + 1] : null;
            if (state != null && File.Exists(state))
                seed = state;
            S.Load(seed);
            Console.WriteLine($"ApiServer: loaded {seed}");

            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            if (!args.Any(a => a.StartsWith("--urls")))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            _app = builder.Build();
            MapAccount();
            MapSync();
            MapSessions();
            MapProfiles();
            MapGroups();
            On("GET", "debug/store/{collection}", Access.None, c => Json(new JArray(S.All((string)c.Http.Request.RouteValues["collection"]).Select(r => r.DeepClone()))));
            On("DELETE", "debug/store/{collection}/{id}", Access.None, c =>
            {
                var r = S.Find((string)c.Http.Request.RouteValues["collection"], c.Id("id"));
                if (r == null)
                    return Err(404, "Not found.");
                S.Delete(r);
                return Json("OK");
            });
            if (state != null)
                _app.Lifetime.ApplicationStopping.Register(() => { lock (S.Lock) S.Save(state); });
            _app.Run();
        }

        // Plumbing //

        private static void On(string verb, string pattern, Access access, Func<Ctx, IResult> handler)
        {
            _app.MapMethods(pattern, new[] { verb }, async (HttpContext http) =>
            {
                string text;
                using (var reader = new StreamReader(http.Request.Body))
                    text = await reader.ReadToEndAsync();
                var c = new Ctx { Http = http };
                try
                {
                    c.Body = Store.Parse(text);
                }
                catch (JsonException)
                {
                    return Err(400, "The request body is not valid JSON.");
                }
                lock (S.Lock)
                {
                    return (access == Access.None ? null : Authenticate(c, access == Access.Required)) ?? handler(c);
                }
            });
        }

        /// <summary>Authorization: Basic base64(deviceId:token), or Bearer token for the PDF download.</summary>
        private static IResult Authenticate(Ctx c, bool required)
        {
            var header = (string)c.Http.Request.Headers.Authorization;
            JObject device = null;
            try
            {
                if (header?.StartsWith("Basic ") == true)
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                    var colon = pair.IndexOf(':');
                    if (colon > 0)
                        device = FindDevice(pair.Substring(0, colon), pair.Substring(colon + 1));
                }
                else if (header?.StartsWith("Bearer ") == true)
                    device = FindDevice(null, header.Substring(7).Trim());
            }
            catch (FormatException)
            {
            }

            var account = device == null ? null : S.Find("accounts", (int)device["account_id"]);
            if (account == null)
                return required ? Err(401, "There was a problem with your login credentials. Please sign in again.") : null;

            var reason = (string)device["force_logout_reason"] ?? (string)account["force_logout_reason"];
            if (!string.IsNullOrEmpty(reason))
            {
                c.Http.Response.Headers["ForceLogoutReason"] = reason;
                return Err(403, reason);
            }
            c.Account = account;
            c.Device = device;
            c.Orgs = S.OrgIds(account);
            return null;
        }

        private static JObject FindDevice(string deviceId, string token) => string.IsNullOrEmpty(token) ? null :
            S.Live("devices").FirstOrDefault(d => (string)d["token"] == token && (deviceId == null || (string)d["device_id"] == deviceId));

        private static IResult Json(JToken value, int status = 200) =>
            Results.Text(value?.ToString(Formatting.None) ?? "null", "application/json", Encoding.UTF8, status);

        private static IResult Err(int status, string message) => Json(new JObject { ["message"] = message }, status);

        private static IResult NotFound(string what) => Err(404, what + " was not found.");

        private static bool Same(JToken a, JToken b) => Store.HasValue(a) && Store.HasValue(b) &&
            string.Equals((string)a, (string)b, StringComparison.OrdinalIgnoreCase);

        private static string Now => DateTime.UtcNow.ToString("o");

        private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

        private static bool Mine(Ctx c, string collection, JObject r) => S.InScope(collection, r, c.Orgs, c.AccountId);

        /// <summary>Replaces the fields of a record with the body's, keeping id and the named server fields when the body lacks them.</summary>
        private static JObject Replace(JObject record, JObject body, params string[] keep)
        {
            foreach (var p in record.Properties().Where(p => !p.Name.StartsWith("_") && p.Name != "id" &&
                                                              !(keep.Contains(p.Name) && body[p.Name] == null)).ToList())
                p.Remove();
            foreach (var p in body.Properties().Where(p => p.Name != "id" && !p.Name.StartsWith("_")))
                record[p.Name] = p.Value.DeepClone();
            S.Touch(record);
            return record;
        }

        // Accounts //

        private static JObject AccountJson(JObject account, JObject device, bool mfaPending, string message = null)
        {
            var json = Store.Clean(account);
            foreach (var key in new[] { "password", "mfa_code", "force_logout_reason" })
                json.Remove(key);
            json["mfa_is_required"] = mfaPending;
            json["operation_successful"] = true;
            json["message"] = message;
            if (device != null)
            {
                json["device_id"] = device["device_id"];
                json["device_name"] = device["device_name"];
                json["system_type_id"] = device["system_type_id"];
                json["device_notification_token"] = device["device_notification_token"];
                json["token"] = mfaPending ? null : device["token"];
            }
            return json;
        }

        private static JObject AccountByEmail(JToken email) => S.Live("accounts").FirstOrDefault(a => Same(a["email"], email));

        private static JObject DeviceFor(JObject account, JObject body)
        {
            var deviceId = (string)body["device_id"] ?? "";
            var device = S.Live("devices").FirstOrDefault(d => (int)d["account_id"] == (int)account["id"] && (string)d["device_id"] == deviceId)
                         ?? S.Add("devices", new JObject { ["account_id"] = account["id"], ["device_id"] = deviceId });
            if (body["device_name"] != null)
                device["device_name"] = body["device_name"];
            if (body["system_type_id"] != null)
                device["system_type_id"] = body["system_type_id"];
            S.Touch(device);
            return device;
        }

        private static void MapAccount()
        {
            On("POST", "account/token", Access.None, c =>
            {
                var account = AccountByEmail(c.Obj["email"]);
                if (account == null || (string)account["password"] != (string)c.Obj["password"])
                    return Err(401, "The email or password you entered is incorrect.");
                var device = DeviceFor(account, c.Obj);
                // A new sign-in clears a forced logout of this device.
                device.Remove("force_logout_reason");
                if ((bool?)account["mfa_is_required"] == true && (bool?)device["mfa_verified"] != true)
                {
                    device["token"] = null;
                    return Json(AccountJson(account, device, true));
                }
                device["token"] = NewToken();
                return Json(AccountJson(account, device, false));
            });

            On("POST", "account/logoutdevice", Access.None, c =>
            {
                var account = AccountByEmail(c.Obj["email"]);
                var device = account == null ? null : S.Live("devices").FirstOrDefault(d =>
                    (int)d["account_id"] == (int)account["id"] && Same(d["device_id"], c.Obj["device_id"]));
                if (device != null)
                {
                    device["token"] = null;
                    S.Touch(device);
                }
                return Json(account == null ? new JObject { ["operation_successful"] = true } : AccountJson(account, device, false));
            });

            On("POST", "account/updatedevicenotificationtoken", Access.Required, c =>
            {
                c.Device["device_notification_token"] = c.Obj["device_notification_token"];
                S.Touch(c.Device);
                return Json(AccountJson(c.Account, c.Device, false));
            });

            On("POST", "account/forgotpassword", Access.None, c =>
            {
                S.Add("password_requests", new JObject { ["email"] = c.Obj["email"], ["requested_on"] = Now });
                Console.WriteLine($"ApiServer: password reset requested for {c.Obj["email"]}");
                return Json(new JObject
                {
                    ["email"] = c.Obj["email"], ["operation_successful"] = true,
                    ["message"] = "If an account exists for this email, a reset link has been sent."
                });
            });

            On("POST", "account/updatepassword", Access.None, c =>
            {
                var account = AccountByEmail(c.Obj["email"]);
                if (account == null || (string)account["password"] != (string)c.Obj["old_password"])
                    return Err(400, "The current password is incorrect.");
                if (string.IsNullOrEmpty((string)c.Obj["new_password"]))
                    return Err(400, "Please enter a new password.");
                account["password"] = c.Obj["new_password"];
                account["password_change_required"] = false;
                S.Touch(account);
                return Json(AccountJson(account, DeviceFor(account, c.Obj), false));
            });

            On("POST", "account/requestmfacode", Access.None, c =>
            {
                var account = AccountByEmail(c.Obj["email"]);
                if (account == null)
                    return Err(400, "No account was found for this email.");
                account["mfa_code"] = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                Console.WriteLine($"ApiServer: MFA code for {account["email"]} (method {c.Obj["verification_method"] ?? 0}): {account["mfa_code"]}");
                return Json("Sent");
            });

            On("POST", "account/verifymfacode", Access.None, c =>
            {
                var account = AccountByEmail(c.Obj["email"]);
                if (account == null)
                    return Err(400, "No account was found for this email.");
                var device = DeviceFor(account, c.Obj);
                if (!Store.HasValue(account["mfa_code"]) || (string)account["mfa_code"] != (string)c.Obj["mfa_code"])
                {
                    var failed = AccountJson(account, device, true, "The code you entered is incorrect.");
                    failed["operation_successful"] = false;
                    return Json(failed);
                }
                account.Remove("mfa_code");
                device["mfa_verified"] = true;
                device["token"] = NewToken();
                return Json(AccountJson(account, device, false));
            });

            // Login method for an email (LoginMethodResponse).
            On("POST", "account/checkemail", Access.None, c =>
            {
                var account = AccountByEmail(c.Obj["email"]);
                return Json(new JObject
                {
                    ["email_address"] = c.Obj["email"],
                    ["authentication_source_type_id"] = account?["authentication_source_type_id"] ?? 1,
                    ["saml_partner_name"] = account?["saml_partner_name"],
                    ["allow_ixvabex_username_password"] = account?["allow_ixvabex_username_password"] ?? true
                });
            });
        }

        // Sync //

        private static void MapSync()
        {
            On("GET", "sync/getinitiallogindata", Access.Required, c => Json(S.SyncInfo(c.Account, 0, true)));
            On("GET", "sync/settings/{type}", Access.Optional, c => Json(S.Settings));
            // Tests-only sync of one profile (TestsOnlySyncInfo).
            On("GET", "sync/tests/{profileId}", Access.Required, c =>
            {
                var profile = S.Find("profiles", c.Id("profileId"));
                if (!Mine(c, "profiles", profile))
                    return NotFound("The profile");
                return Json(new JObject { ["tests"] = new JArray(S.Live("tests").Where(t => (int?)t["profile_id"] == (int)profile["id"]).Select(Store.Clean)) });
            });
            On("POST", "sync/SaveAccountActivityLogs", Access.Required, c =>
            {
                foreach (var log in (c.Body as JArray ?? new JArray()).OfType<JObject>())
                {
                    log.Remove("id");
                    log["account_id"] = c.AccountId;
                    S.Add("account_activity_logs", log);
                }
                return Json("OK");
            });
            On("GET", "sync/{id?}", Access.Required, c =>
            {
                long.TryParse((string)c.Http.Request.RouteValues["id"], out var since);
                return Json(S.SyncInfo(c.Account, since, false));
            });
        }

        // Baseline sessions //

        private static JObject Enrich(JObject session)
        {
            var json = Store.Clean(session);
            var orgId = (int?)session["organization_id"] ?? 0;
            var org = S.Find("organizations", orgId);
            var protocols = S.Live("organization_protocols").Where(p => (int?)p["organization_id"] == orgId).ToList();
            var protocol = protocols.FirstOrDefault(p => (int)p["id"] == ((int?)session["protocol_id"] ?? 0))
                           ?? protocols.FirstOrDefault(p => (bool?)p["is_default"] == true);
            var profile = S.Find("profiles", (int?)session["profile_id"] ?? 0);
            var group = S.Find("groups", (int?)session["group_id"] ?? 0);
            json["organization"] = org == null ? null : Store.Clean(org);
            json["organization_name"] = org?["name"];
            json["organization_protocol"] = protocol == null ? null : Store.Clean(protocol);
            json["protocol_name"] = protocol?["name"];
            json["profile"] = profile == null ? null : Store.Clean(profile);
            json["profile_name"] = profile == null ? null : $"{profile["first_name"]} {profile["last_name"]}";
            json["group_name"] = group?["name"];
            json["regulation_measures"] = new JArray(S.Live("all_measures")
                .Where(m => !Store.HasValue(m["organization_id"]) || (int)m["organization_id"] == orgId).Select(Store.Clean));
            json["organization_surveys"] = new JArray(S.Live("organization_surveys")
                .Where(s => (int?)s["organization_id"] == orgId).Select(Store.Clean));
            json["tests"] = new JArray(S.Live("tests").Where(t => (int?)t["baseline_session_id"] == (int)session["id"]).Select(Store.Clean));
            return json;
        }

        private static bool IsOpen(JObject session) =>
            !Store.HasValue(session["ends_on"]) || !DateTimeOffset.TryParse((string)session["ends_on"], out var end) || end > DateTimeOffset.UtcNow;

        /// <summary>
        /// The session by id. Signed-in callers need it in their organizations; anyone else (a session
        /// code taken without an account) needs it open, and is then scoped to its organization.
        /// </summary>
        private static JObject Session(Ctx c, int id)
        {
            var session = S.Find("baseline_sessions", id);
            if (session == null)
                return null;
            if (c.Account != null)
                return Mine(c, "baseline_sessions", session) ? session : null;
            if (!IsOpen(session))
                return null;
            c.Orgs = new HashSet<int> { (int)session["organization_id"] };
            return session;
        }

        private static string NewCode()
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string code;
            do
                code = new string(Enumerable.Range(0, 5).Select(_ => letters[RandomNumberGenerator.GetInt32(letters.Length)]).ToArray());
            while (S.All("baseline_sessions").Any(s => Same(s["code"], code)));
            return code;
        }

        private static void MapSessions()
        {
            On("GET", "baseline-sessions/code/{code}", Access.Optional, c =>
            {
                var session = S.Live("baseline_sessions").FirstOrDefault(s => Same(s["code"], (string)c.Http.Request.RouteValues["code"]));
                if (session == null || !IsOpen(session))
                    return Err(400, "Invalid Code. Please contact your administrator or Ixvabex Support.");
                return Json(Enrich(session));
            });

            On("GET", "baseline-sessions/getallsessions/{orgId?}", Access.Required, c =>
            {
                var orgId = c.Id("orgId");
                return Json(new JArray(S.Live("baseline_sessions")
                    .Where(s => Mine(c, "baseline_sessions", s) && (orgId == 0 || (int?)s["organization_id"] == orgId)).Select(Enrich)));
            });

            On("POST", "baseline-sessions", Access.Required, c =>
            {
                var session = c.Obj;
                session.Remove("id");
                if (!c.Orgs.Contains((int?)session["organization_id"] ?? 0))
                    session["organization_id"] = c.Orgs.FirstOrDefault();
                session["code"] = NewCode();
                session["session_unique_id"] ??= Guid.NewGuid().ToString();
                session["created_by_account_id"] = c.AccountId;
                session["created_on"] = Now;
                S.Add("baseline_sessions", session);
                return Json(Enrich(session));
            });

            On("POST", "baseline-sessions/update-session-end-date", Access.Required, c =>
            {
                var session = Session(c, (int?)c.Obj["id"] ?? 0);
                if (session == null)
                    return NotFound("The session");
                session["ends_on"] = c.Obj["ends_on"];
                S.Touch(session);
                return Json(Enrich(session));
            });

            On("POST", "baseline-sessions/{sid:int}/profiles", Access.Optional, c =>
            {
                var session = Session(c, c.Id("sid"));
                if (session == null)
                    return NotFound("The session");
                c.Obj["organization_id"] = session["organization_id"];
                var existing = S.Find("profiles", (int?)c.Obj["id"] ?? 0);
                return Mine(c, "profiles", existing) ? UpdateProfile(existing, c.Obj) : CreateProfile(c);
            });

            On("POST", "baseline-sessions/{sid:int}/profiles/{pid:int}/tests", Access.Optional, c => CreateTest(c, Session(c, c.Id("sid"))));
            On("POST", "baseline-sessions/{sid:int}/appendTestResult/{tid:int}", Access.Optional, c => AppendResult(c, SessionTest(c, c.Id("tid")), false));
            On("POST", "baseline-sessions/{sid:int}/uploadTestResultData/{tid:int}", Access.Optional, c => AppendResult(c, SessionTest(c, c.Id("tid")), true));
            On("POST", "baseline-sessions/{sid:int}/profiles/{pid:int}/completeTest", Access.Optional, c => CompleteTest(c, SessionTest(c, TestIdOf(c))));
            On("POST", "baseline-sessions/{sid:int}/profiles/{pid:int}/update-test-note/{tid:int}", Access.Optional, c => SetNote(SessionTest(c, c.Id("tid")), c.Obj));
            // The first segment is the profile id.
            On("PUT", "baseline-sessions/{pid:int}/update-test-result-is-excluded-from-session/{sid:int}", Access.Required, c => SetExcluded(c, c.Id("pid")));

            // Account notifications of a session (BaselineSessionAccountNotification list).
            On("GET", "baseline-sessions/{sid:int}/accountnotifications", Access.Required, c =>
            {
                var session = Session(c, c.Id("sid"));
                return session == null ? NotFound("The session") : Json(Notifications(session));
            });
            On("POST", "baseline-sessions/{sid:int}/accountnotifications", Access.Required, c =>
            {
                var session = Session(c, c.Id("sid"));
                if (session == null)
                    return NotFound("The session");
                foreach (var item in (c.Body as JArray ?? new JArray { c.Obj }).OfType<JObject>())
                {
                    item["baseline_session_id"] = session["id"];
                    item["is_enabled"] = item["is_enabled"] ?? false;
                    var existing = S.Live("baseline_session_account_notifications").FirstOrDefault(n =>
                        (int?)n["id"] == ((int?)item["id"] ?? -1) || (Same(n["baseline_session_id"], item["baseline_session_id"]) &&
                            Same(n["account_id"], item["account_id"]) && Same(n["communication_type_id"], item["communication_type_id"])));
                    if (existing != null)
                        Replace(existing, item);
                    else
                    {
                        item.Remove("id");
                        S.Add("baseline_session_account_notifications", item);
                    }
                }
                return Json(Notifications(session));
            });
        }

        private static JArray Notifications(JObject session) => new JArray(S.Live("baseline_session_account_notifications")
            .Where(n => (int?)n["baseline_session_id"] == (int)session["id"]).Select(Store.Clean));

        private static JObject SessionTest(Ctx c, int testId)
        {
            var session = Session(c, c.Id("sid"));
            var test = S.Find("tests", testId);
            return session != null && Mine(c, "tests", test) ? test : null;
        }

        // Profiles and tests //

        private static IResult CreateProfile(Ctx c)
        {
            var profile = c.Obj;
            var existing = S.Live("profiles").FirstOrDefault(p => Same(p["client_id"], profile["client_id"]));
            if (existing != null)
                return Json(Store.Clean(existing));
            profile.Remove("id");
            profile.Remove("groups");
            profile.Remove("org_protocol");
            if (!c.Orgs.Contains((int?)profile["organization_id"] ?? 0))
                profile["organization_id"] = c.Orgs.FirstOrDefault();
            S.Add("profiles", profile);
            return Json(Store.Clean(profile));
        }

        private static IResult UpdateProfile(JObject profile, JObject body)
        {
            body.Remove("groups");
            body.Remove("org_protocol");
            // The app sends no client_id and no name; they are kept or derived as at creation.
            Replace(profile, body, "organization_id", "client_id");
            Store.DeriveProfile(profile);
            return Json(Store.Clean(profile));
        }

        private static JObject Profile(Ctx c)
        {
            var profile = S.Find("profiles", c.Id("pid"));
            return Mine(c, "profiles", profile) ? profile : null;
        }

        private static JObject ProfileTest(Ctx c, int testId)
        {
            var test = S.Find("tests", testId);
            return test != null && (int?)test["profile_id"] == c.Id("pid") && Mine(c, "tests", test) ? test : null;
        }

        private static int TestIdOf(Ctx c) => (int?)c.Obj["id"] ??
            (int?)S.Live("tests").FirstOrDefault(t => Same(t["unique_id"], c.Obj["unique_id"]))?["id"] ?? 0;

        private static IResult CreateTest(Ctx c, JObject session)
        {
            var profile = Profile(c);
            if (profile == null || (session == null && c.Http.Request.Path.StartsWithSegments("/baseline-sessions")))
                return NotFound("The profile or session");
            var test = c.Obj;
            // A retried upload of the same test returns the stored one.
            var existing = S.Live("tests").FirstOrDefault(t => Same(t["unique_id"], test["unique_id"]));
            if (existing != null)
                return Json(Store.Clean(existing));
            var results = test["test_results"] as JArray ?? new JArray();
            test.Remove("id");
            test["profile_id"] = profile["id"];
            test["test_results"] = new JArray();
            if (session != null)
            {
                test["baseline_session_id"] = session["id"];
                test["session_unique_id"] = session["session_unique_id"];
            }
            S.Add("tests", test);
            foreach (var result in results.OfType<JObject>())
                PutResult(test, result, false);
            return Json(Store.Clean(test));
        }

        /// <summary>Adds a result to its test, or updates the one with the same unique_id (or id).</summary>
        private static JObject PutResult(JObject test, JObject result, bool dataOnly)
        {
            var results = (JArray)(test["test_results"] ??= new JArray());
            var existing = results.OfType<JObject>().FirstOrDefault(r => Same(r["unique_id"], result["unique_id"]) ||
                                                                         (((int?)result["id"] ?? 0) != 0 && (int?)r["id"] == (int?)result["id"]));
            if (existing == null)
            {
                if (dataOnly)
                    return null;
                existing = new JObject { ["id"] = S.NextId("results") };
                results.Add(existing);
            }
            foreach (var p in result.Properties().Where(p => p.Name != "id" && (!dataOnly || p.Name == "data")))
                existing[p.Name] = p.Value.DeepClone();
            existing["profile_test_id"] = test["id"];
            S.Touch(test);
            return existing;
        }

        private static IResult AppendResult(Ctx c, JObject test, bool dataOnly)
        {
            if (test == null)
                return NotFound("The test");
            var result = PutResult(test, c.Obj, dataOnly);
            return result == null ? NotFound("The test result") : Json(result);
        }

        private static IResult CompleteTest(Ctx c, JObject test)
        {
            if (test == null)
                return NotFound("The test");
            foreach (var p in c.Obj.Properties().Where(p => p.Name != "id" && p.Name != "profile_id" && p.Name != "test_results"))
                test[p.Name] = p.Value.DeepClone();
            // A false is never sent (DefaultValueHandling.Ignore), so a missing flag means false.
            test["is_incomplete"] = c.Obj["is_incomplete"] ?? false;
            foreach (var result in (c.Obj["test_results"] as JArray ?? new JArray()).OfType<JObject>())
                PutResult(test, result, false);
            S.Touch(test);
            return Json(Store.Clean(test));
        }

        private static IResult SetNote(JObject test, JObject body)
        {
            if (test == null)
                return NotFound("The test");
            test["note"] = body["note"];
            S.Touch(test);
            return Json(Store.Clean(test));
        }

        private static IResult SetExcluded(Ctx c, int profileId)
        {
            foreach (var test in S.Live("tests").Where(t => (int?)t["profile_id"] == profileId && Mine(c, "tests", t)))
            {
                var result = (test["test_results"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(r =>
                    Same(r["unique_id"], c.Obj["unique_id"]) || (((int?)c.Obj["id"] ?? 0) != 0 && (int?)r["id"] == (int?)c.Obj["id"]));
                if (result == null)
                    continue;
                result["is_excluded"] = c.Obj["is_excluded"] ?? false;
                S.Touch(test);
                return Json(result);
            }
            return NotFound("The test result");
        }

        private static IResult Child(Ctx c, string collection, bool create)
        {
            var profile = Profile(c);
            if (profile == null)
                return NotFound("The profile");
            var body = c.Obj;
            body["profile_id"] = profile["id"];
            if (create)
            {
                var existing = S.Live(collection).FirstOrDefault(r => Same(r["client_id"], body["client_id"]));
                if (existing != null)
                    return Json(Store.Clean(existing));
                body.Remove("id");
                return Json(Store.Clean(S.Add(collection, body)));
            }
            var record = S.Find(collection, c.Id("id"));
            if (record == null || (int?)record["profile_id"] != (int)profile["id"])
                return NotFound("The record");
            Replace(record, body);
            // An event sent with a deleted_on date is removed, and goes out to sync as a Delete.
            if (Store.HasValue(body["deleted_on"]))
                S.Delete(record);
            return Json(Store.Clean(record));
        }

        private static byte[] TestPdf(JObject test)
        {
            var profile = S.Find("profiles", (int?)test["profile_id"] ?? 0);
            var lines = new List<string>
            {
                "Ixvabex Test Report",
                $"Profile: {profile?["first_name"]} {profile?["last_name"]}",
                $"Test date: {test["completed_on"]}",
                $"Test: {test["name"] ?? "Test " + test["id"]}"
            };
            lines.AddRange((test["test_results"] as JArray ?? new JArray()).OfType<JObject>()
                .Select(r => $"Result: test {r["test_id"]}  score {r["score"]}  {r["display"]}"));
            return Pdf.Make(lines);
        }

        private static void MapProfiles()
        {
            On("POST", "profiles", Access.Required, CreateProfile);
            On("PUT", "profiles/{pid:int}", Access.Required, c =>
            {
                var profile = Profile(c);
                return profile == null ? NotFound("The profile") : UpdateProfile(profile, c.Obj);
            });
            On("GET", "profiles/{pid:int}/sessions", Access.Required, c =>
            {
                var profile = Profile(c);
                if (profile == null)
                    return NotFound("The profile");
                var sessionIds = S.Live("tests").Where(t => (int?)t["profile_id"] == c.Id("pid")).Select(t => (int?)t["baseline_session_id"]).ToList();
                return Json(new JArray(S.Live("baseline_sessions").Where(s => Mine(c, "baseline_sessions", s) &&
                    ((int?)s["profile_id"] == c.Id("pid") || sessionIds.Contains((int)s["id"]))).Select(Enrich)));
            });
            On("POST", "profiles/{pid:int}/accesslink", Access.Required, c =>
            {
                var profile = Profile(c);
                if (profile == null)
                    return NotFound("The profile");
                var uniqueId = Guid.NewGuid().ToString();
                var link = S.Add("profile_access_links", new JObject
                {
                    ["profile_id"] = profile["id"], ["unique_id"] = uniqueId, ["expires_on"] = DateTime.UtcNow.AddDays(7).ToString("o"),
                    ["link"] = $"{c.Http.Request.Scheme}://{c.Http.Request.Host}/profile-access/{uniqueId}"
                });
                return Json(Store.Clean(link));
            });

            On("POST", "profiles/{pid:int}/events", Access.Required, c => Child(c, "profile_events", true));
            On("PUT", "profiles/{pid:int}/events/{id:int}", Access.Required, c => Child(c, "profile_events", false));
            On("POST", "profiles/{pid:int}/demands", Access.Required, c => Child(c, "profile_test_demands", true));
            On("PUT", "profiles/{pid:int}/demands/{id:int}", Access.Required, c => Child(c, "profile_test_demands", false));

            On("POST", "profiles/{pid:int}/tests", Access.Required, c => CreateTest(c, null));
            On("POST", "profiles/{pid:int}/appendTestResult/{tid:int}", Access.Required, c => AppendResult(c, ProfileTest(c, c.Id("tid")), false));
            On("POST", "profiles/{pid:int}/uploadTestResultData/{tid:int}", Access.Required, c => AppendResult(c, ProfileTest(c, c.Id("tid")), true));
            On("POST", "profiles/{pid:int}/completeTest", Access.Required, c => CompleteTest(c, ProfileTest(c, TestIdOf(c))));
            On("POST", "profiles/{pid:int}/sendSafetyCoachAlert", Access.Required, c =>
            {
                var test = ProfileTest(c, TestIdOf(c));
                if (test == null)
                    return NotFound("The test");
                S.Add("safety_coach_alerts", new JObject
                {
                    ["profile_id"] = test["profile_id"], ["profile_test_id"] = test["id"], ["account_id"] = c.AccountId, ["created_on"] = Now
                });
                Console.WriteLine($"ApiServer: safety coach alert for profile {test["profile_id"]}, test {test["id"]}");
                return Json(Store.Clean(test));
            });

            // ExportProfilePdf reads the bytes as JSON, i.e. a base64 string.
            On("POST", "profiles/test/{tid:int}/GetProfileTestPdfFromPortal", Access.Required, c =>
            {
                var test = S.Find("tests", c.Id("tid"));
                return Mine(c, "tests", test) ? Json(Convert.ToBase64String(TestPdf(test))) : NotFound("The test");
            });
            // The view models download this one to a file (query: password, includedTestIds, timezone).
            On("GET", "profiles/{pid:int}/test/{tid:int}/GetProfileTestPdfFromPortal", Access.Required, c =>
            {
                var test = ProfileTest(c, c.Id("tid"));
                return test == null ? NotFound("The test") : Results.File(TestPdf(test), "application/pdf", $"test-{test["id"]}.pdf");
            });

            On("PUT", "profiles/{pid:int}/baseline-start-date", Access.Required, c =>
            {
                var profile = Profile(c);
                if (profile == null)
                    return NotFound("The profile");
                // No body clears the date.
                profile["baseline_start_date"] = c.Body?["startDate"];
                S.Touch(profile);
                return Json("OK");
            });
            On("PUT", "profiles/{pid:int}/snooze-date", Access.Required, c =>
            {
                var profile = Profile(c);
                if (profile == null)
                    return NotFound("The profile");
                profile["test_demand_snooze_start_date"] = c.Obj["snoozeStartDate"];
                profile["test_demand_snooze_end_date"] = c.Obj["snoozeEndDate"];
                S.Touch(profile);
                return Json("OK");
            });
            On("PUT", "profiles/{pid:int}/update-test-result-is-excluded", Access.Required, c => SetExcluded(c, c.Id("pid")));
            On("PUT", "profiles/{pid:int}/update-is-non-baseline", Access.Required, c =>
            {
                var test = ProfileTest(c, TestIdOf(c));
                if (test == null)
                    return NotFound("The test");
                test["is_non_baseline"] = c.Obj["is_non_baseline"] ?? false;
                S.Touch(test);
                return Json(Store.Clean(test));
            });
            On("PUT", "profiles/{pid:int}/update-profile-test-note", Access.Required, c => SetNote(ProfileTest(c, TestIdOf(c)), c.Obj));
        }

        // Groups //

        /// <summary>The group's preference list; a PUT replaces it (records left out are deleted).</summary>
        private static IResult Preferences(Ctx c, string collection, bool put)
        {
            var group = S.Find("groups", c.Id("gid"));
            if (!Mine(c, "groups", group))
                return NotFound("The group");
            var current = S.Live(collection).Where(p => (int?)p["group_id"] == (int)group["id"]).ToList();
            if (put)
            {
                var items = (c.Body as JArray ?? new JArray()).OfType<JObject>().ToList();
                foreach (var old in current.Where(o => !items.Any(i => (int?)i["id"] == (int)o["id"])))
                    S.Delete(old);
                foreach (var item in items)
                {
                    item["group_id"] = group["id"];
                    var old = current.FirstOrDefault(o => (int?)item["id"] == (int)o["id"]);
                    if (old != null)
                        Replace(old, item);
                    else
                    {
                        item.Remove("id");
                        S.Add(collection, item);
                    }
                }
                current = S.Live(collection).Where(p => (int?)p["group_id"] == (int)group["id"]).ToList();
            }
            return Json(new JArray(current.Select(Store.Clean)));
        }

        private static void MapGroups()
        {
            On("GET", "groups/getgrouppreferencesbygroup/{gid:int}", Access.Required, c => Preferences(c, "group_demand_type_preferences", false));
            On("PUT", "groups/{gid:int}/preferences", Access.Required, c => Preferences(c, "group_demand_type_preferences", true));
            On("GET", "groups/getgroupnotificationpreferencesbygroup/{gid:int}", Access.Required, c => Preferences(c, "group_notification_preferences", false));
            On("PUT", "groups/{gid:int}/notificationpreferences", Access.Required, c => Preferences(c, "group_notification_preferences", true));
        }
    }
}
