/*
 * Checks two-way sync between the app's Realm store and the server: local tests receive their
 * server ids, server edits and deletions reach Realm, a blocker turns a sync into a successful
 * no-op, and a refused test stays pending. RenameOnServer and Api change server data through its
 * HTTP API, signed with the app's own Basic credentials, so the app sees those changes only after
 * it syncs.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using MvvmCross;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixvabex.Tests.Jobs
{
    public class SyncTests
    {
        [Fact]
        public async Task SyncNowUploadsAnOfflineTestThenDownloadsTheServersChanges()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            var test = new ProfileTest { ProfileId = 1, CompletedOn = DateTimeOffset.UtcNow };
            session.App.SaveTest(test);
            // The server change is made before syncing, so one sync must both upload the test and
            // download the new name.
            await RenameOnServer(session, 2, "Jordyn");

            await AppSession.Run(session.Presenter.Tabs.OfType<MoreViewModel>().Single().ShowSyncOptionsCommand);
            var options = await session.WaitFor<SyncOptionsViewModel>();
            await AppSession.Run(options.PerformSyncCommand);

            var realm = session.App.GetRealmInstance();
            // Waits up to 10 s for the download; the upload is then checked by matching unique
            // ids, since the local test gets the server's id only through the sync.
            await AppSession.Until(() => realm.All<Profile>().ToList().Single(p => p.Id == 2).FirstName == "Jordyn", 10000, "the download");
            var serverTest = (await session.ServerStore("tests")).Single(t => (string)t["unique_id"] == test.UniqueId);
            Assert.Equal((int)serverTest["id"], realm.All<ProfileTest>().ToList().Single(t => t.UniqueId == test.UniqueId).Id);
        }

        [Fact]
        public async Task ASyncUnderABlockerDoesNothing()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            var test = new ProfileTest { ProfileId = 1, CompletedOn = DateTimeOffset.UtcNow };
            session.App.SaveTest(test);
            await RenameOnServer(session, 2, "Jordyn");
            var validationId = session.App.GetCurrentAccount().SyncValidationId;

            using (session.App.CreateSyncBlocker())
                Assert.True((await session.App.PerformSyncAsync()).IsSuccess);

            var realm = session.App.GetRealmInstance();
            Assert.Equal(0, realm.All<ProfileTest>().ToList().Single(t => t.UniqueId == test.UniqueId).Id);
            // The server store still holds only the one test it started with.
            Assert.Single(await session.ServerStore("tests"));
            Assert.Equal("Jordan", realm.All<Profile>().ToList().Single(p => p.Id == 2).FirstName);
            Assert.Equal(validationId, session.App.GetCurrentAccount().SyncValidationId);
        }

        [Fact]
        public async Task ATestTheServerRefusesStaysPending()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            // The server refuses a test for profile 999, so the sync below reports failure and the
            // test keeps Id 0.
            var test = new ProfileTest { ProfileId = 999, CompletedOn = DateTimeOffset.UtcNow };
            session.App.SaveTest(test);

            Assert.True((await session.App.PerformSyncAsync()).IsFailure);
            Assert.Equal(0, session.App.GetRealmInstance().All<ProfileTest>().ToList().Single(t => t.UniqueId == test.UniqueId).Id);
            Assert.Single(await session.ServerStore("tests"));
        }

        [Fact]
        public async Task ADeltaThatDeletesRemovesTheLocalRecord()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            var realm = session.App.GetRealmInstance();
            Assert.Contains(realm.All<ProfileEvent>().ToList(), e => e.Id == 1);
            (await session.Http.DeleteAsync("debug/store/profile_events/1")).EnsureSuccessStatusCode();

            // The record was deleted on the server through its debug store endpoint just above;
            // the sync's delta then removes it from Realm.
            Assert.True((await session.App.PerformSyncAsync()).IsSuccess);
            Assert.DoesNotContain(session.App.GetRealmInstance().All<ProfileEvent>().ToList(), e => e.Id == 1);
        }

        [Fact]
        public async Task SyncTestsOnAProfileBringsItsTestsFromTheServer()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            var uniqueId = Guid.NewGuid().ToString();
            // Posted straight to the server with a fresh GUID as unique id and a round-trip ("o")
            // timestamp, so the app has never seen this test.
            await Api(session, HttpMethod.Post, "profiles/2/tests", new JObject { ["unique_id"] = uniqueId, ["completed_on"] = DateTimeOffset.UtcNow.ToString("o") });
            await session.App.ShowProfile(2);
            var profile = await session.WaitFor<ProfileViewModel>();

            // SyncTests on the profile pulls the new test without PerformSyncAsync being called;
            // it lands with ProfileId 2 and the server's non-zero id.
            await profile.SyncTests();
            var local = session.App.GetRealmInstance().All<ProfileTest>().ToList().Single(t => t.UniqueId == uniqueId);
            Assert.Equal(2, local.ProfileId);
            Assert.NotEqual(0, local.Id);
        }

        private static async Task RenameOnServer(AppSession session, int profileId, string firstName)
        {
            // The whole stored record is read, only first_name is changed, and the full object is
            // PUT back.
            var profile = (JObject)(await session.ServerStore("profiles")).Single(p => (int)p["id"] == profileId);
            profile["first_name"] = firstName;
            await Api(session, HttpMethod.Put, "profiles/" + profileId, profile);
        }

        /// <summary>A call to the server signed as the app's device.</summary>
        private static async Task Api(AppSession session, HttpMethod method, string path, JObject body)
        {
            // The path is relative, so it resolves against the HttpClient's BaseAddress; the body
            // is the JSON text sent as UTF-8.
            var request = new HttpRequestMessage(method, path) { Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json") };
            // The Basic credentials come from the app's ApiAuthenticationService, resolved from
            // the MvvmCross container, so the call is signed as the app's device.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Mvx.IoCProvider.Resolve<ApiAuthenticationService>().AuthHeaderValue);
            (await session.Http.SendAsync(request)).EnsureSuccessStatusCode();
        }
    }
}
