/*
 * Exercises the profile screens through a running app session: the dashboard, groups, a group's
 * profile list, the add and edit form, profile detail with its baseline date, PDF export, share
 * links and activity logging. The helpers sign in and open a group list or a profile, then wait
 * for its JSON so that callers can parse it at once. Assertions compare three places: the view
 * model's JSON, rows in the server store read through ServerStore, and the local Realm database.
 * Tests that go through an action sheet pass the option number as console input to StartAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixvabex.Tests.Jobs
{
    /// <summary>Jobs 12-18: dashboard, groups, profiles, profile create/edit/view, PDF, share link.</summary>
    public class ProfileTests
    {
        /// <summary>Signs in and opens the Junior Varsity group's list of profiles from the Groups tab.</summary>
        private static async Task<ProfilesViewModel> OpenJuniorVarsityAsync(AppSession session)
        {
            await session.SignInAsync();
            // The Groups tab is selected before it is read at index 1.
            session.Presenter.SelectTab(1);
            var groups = (GroupsViewModel)session.Presenter.Tabs[1];
            // The wait covers the groups loading after sign-in. Single then throws unless exactly
            // one group has that name.
            await AppSession.Until(() => groups.Groups != null, 15000, "the groups");
            await groups.ShowProfiles(groups.Groups.Single(g => g.Name == "Junior Varsity"));
            // WaitFor returns the profiles screen that ShowProfiles pushed.
            return await session.WaitFor<ProfilesViewModel>();
        }

        // The dashboard view calls ShowProfile(id) when a profile is tapped.
        private static async Task<ProfileViewModel> OpenProfileAsync(AppSession session, int profileId)
        {
            // The dashboard tab at index 0 opens a profile by id, without going through any list.
            await ((DashboardViewModel)session.Presenter.Tabs[0]).ShowProfile(profileId);
            var profile = await session.WaitFor<ProfileViewModel>();
            await AppSession.Until(() => profile.Json != null, 15000, "the profile JSON");
            return profile;
        }

        [Fact]
        public async Task DashboardShowsTheSyncedStatsAndRecentTests()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            var dashboard = (DashboardViewModel)session.Presenter.Tabs[0];

            // The stats and recent tests load separately, so the test waits for both.
            await AppSession.Until(() => dashboard.DashboardStatsJson != null && dashboard.RecentTestsJson != null, 15000, "the dashboard data");
            var stats = JObject.Parse(dashboard.DashboardStatsJson);
            // The counts come from the synced seed data: four profiles, two groups, one test.
            Assert.Equal(4, (int)stats["profileCount"]);
            Assert.Equal(2, (int)stats["groupCount"]);
            Assert.Equal(1, (int)stats["testCount"]);
            var recent = JArray.Parse(dashboard.RecentTestsJson);
            // Exactly one recent test is expected, and the test checks its last name.
            Assert.Equal("Rivera", (string)Assert.Single(recent)["profileLastName"]);
            Assert.Equal("Riverside Athletics", dashboard.Title);
        }

        [Fact]
        public async Task AGroupOpensTheListOfItsProfiles()
        {
            using var session = await AppSession.StartAsync();
            var profiles = await OpenJuniorVarsityAsync(session);
            await AppSession.Until(() => !string.IsNullOrEmpty(profiles.Json), 15000, "the profiles JSON");
            Assert.Equal("Junior Varsity", profiles.Title);
            // The ids are read as strings and sorted, so they compare in order to the expected
            // array.
            var ids = JObject.Parse(profiles.Json)["profiles"].Select(p => (string)p["id"]).OrderBy(i => i);
            Assert.Equal(new[] { "3", "4" }, ids);
        }

        [Fact]
        public async Task SelectingAProfileInTheListOpensIt()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            var groups = (GroupsViewModel)session.Presenter.Tabs[1];
            // With group Id -1, the list then holds four profiles, as many as the dashboard counts
            // for the organization.
            await groups.ShowProfiles(new NonRealmGroupModel { Id = -1, OrganizationId = 1 });
            var profiles = await session.WaitFor<ProfilesViewModel>();
            await AppSession.Until(() => !string.IsNullOrEmpty(profiles.Json), 15000, "the profiles JSON");
            Assert.Equal(4, profiles.VueProfiles.Count);

            await profiles.HandleProfileSelected(new ProfileListModel { Id = 2, Name = "Lee, Jordan" });

            var profile = await session.WaitFor<ProfileViewModel>();
            // The opened profile's title is its last name.
            Assert.Equal("Lee", profile.Title);
        }

        [Fact]
        public async Task AddProfileFromGroupsCreatesItOnTheServerAndOpensIt()
        {
            // Group Actions: 1 = Add Profile.
            using var session = await AppSession.StartAsync("1\n");
            await session.SignInAsync();
            var groups = (GroupsViewModel)session.Presenter.Tabs[1];
            // The action sheet reads the option "1" from the session's console input.
            await AppSession.Run(groups.ShowActionsCommand);
            var manage = await session.WaitFor<NewManageProfileViewModel>();
            await AppSession.Until(() => manage.Json != null, 15000, "the form JSON");

            // The form JSON is deserialized, edited and passed back to SaveProfile, the same way
            // the page sends it.
            var form = JsonConvert.DeserializeObject<ManageProfileModel>(manage.Json).Profile;
            form.FirstName = "Robin";
            form.LastName = "Hart";
            form.BirthDate = new DateTimeOffset(2009, 5, 1, 0, 0, 0, TimeSpan.Zero);
            // Group 2 is the group that is preselected from the group list in the next test.
            form.GroupIds = new List<int> { 2 };
            await manage.SaveProfile(form);

            var opened = await session.WaitFor<ProfileViewModel>();
            Assert.Equal("Hart", opened.Title);
            // Single also checks that exactly one profile was created with that last name.
            var stored = (await session.ServerStore("profiles")).Single(p => (string)p["last_name"] == "Hart");
            Assert.Equal(1, (int)stored["organization_id"]);
            var local = session.App.GetRealmInstance().All<Profile>().ToList().Single(p => p.LastName == "Hart");
            // The local Realm copy takes the id that the server assigned.
            Assert.Equal((int)stored["id"], local.Id);
        }

        [Fact]
        public async Task AddProfileFromAGroupsListPreselectsThatGroup()
        {
            // Group Actions: 1 = Add Profile.
            using var session = await AppSession.StartAsync("1\n");
            var profiles = await OpenJuniorVarsityAsync(session);
            await AppSession.Run(profiles.ShowActionsCommand);

            var manage = await session.WaitFor<NewManageProfileViewModel>();
            await AppSession.Until(() => manage.Json != null, 15000, "the form JSON");
            // Opening the form from a group's list preselects that group's id, 2.
            Assert.Equal(new List<int> { 2 }, JsonConvert.DeserializeObject<ManageProfileModel>(manage.Json).Profile.GroupIds);
        }

        [Fact]
        public async Task EditProfileSendsTheChangeToTheServerAndStoresIt()
        {
            // Profile actions: 1 = Edit Profile.
            using var session = await AppSession.StartAsync("1\n");
            await session.SignInAsync();
            var profile = await OpenProfileAsync(session, 3);
            await AppSession.Run(profile.ShowActionsCommand);
            var manage = await session.WaitFor<NewManageProfileViewModel>();
            await AppSession.Until(() => manage.Json != null, 15000, "the form JSON");

            var form = JsonConvert.DeserializeObject<ManageProfileModel>(manage.Json).Profile;
            // The edit form is prefilled with the stored values of profile 3.
            Assert.Equal("Sam", form.FirstName);
            form.LastName = "Patel-Ng";
            await manage.SaveProfile(form);

            await session.WaitFor<ProfileViewModel>();
            var stored = (await session.ServerStore("profiles")).Single(p => (int)p["id"] == 3);
            Assert.Equal("Patel-Ng", (string)stored["last_name"]);
            // Fields left unchanged keep their values on the server.
            Assert.Equal("Sam", (string)stored["first_name"]);
            Assert.Equal("Patel-Ng", session.App.GetRealmInstance().All<Profile>().First(p => p.Id == 3).LastName);
        }

        [Fact]
        public async Task AProfileShowsItsHistoryAndSetsTheBaselineStart()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            var profile = await OpenProfileAsync(session, 1);
            var json = JObject.Parse(profile.Json);
            // The profile and its tests sit under webProfileDetail.
            Assert.Equal(1, (int)json["webProfileDetail"]["profile"]["id"]);
            Assert.Single((JArray)json["webProfileDetail"]["tests"]);

            // The page sends the slider's date as "adjustBaselineStartDate".
            await profile.AdjustBaselineStartDate(new DateTime(2026, 10, 1));

            await AppSession.Until(() => profile.SuccessfulBaselineUpdate, 15000, "the baseline start update");
            var stored = (await session.ServerStore("profiles")).Single(p => (int)p["id"] == 1);
            // Only the date part is compared, because the stored value also carries a time.
            Assert.Equal(new DateTime(2026, 10, 1), ((DateTime)stored["baseline_start_date"]).Date);
        }

        [Fact]
        public async Task DownloadReportWritesTheServersPdfToDownloads()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            var profile = await OpenProfileAsync(session, 1);
            // The export's callback sets this path once the file is written.
            string downloaded = null;

            // The page's "downloadTest" message carries this request.
            profile.ExportTestPdf(new DownloadPdfReportRequest
            {
                SelectedTestId = 1, Password = "secret", IncludedTestIds = new List<int> { 1 }, Timezone = "UTC"
            }, path => downloaded = path);

            await AppSession.Until(() => downloaded != null, 15000, "the PDF download");
            // The file is written under the session's data directory, in Downloads.
            Assert.StartsWith(Path.Combine(session.DataDir, "Downloads"), downloaded);
            // The first four bytes must be the PDF signature.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(downloaded), 0, 4));
            // The file's text must contain the profile's last name.
            Assert.Contains("Rivera", File.ReadAllText(downloaded));
        }

        [Fact]
        public async Task ShareProfileGetsAnAccessLinkFromTheServerAndSharesIt()
        {
            // Profile actions: 2 = Share Profile.
            using var session = await AppSession.StartAsync("2\n");
            await session.SignInAsync();
            var profile = await OpenProfileAsync(session, 2);
            await AppSession.Run(profile.ShowActionsCommand);
            var share = await session.WaitFor<ShareProfileViewModel>();
            // The test waits until both the property and the page JSON carry a link.
            await AppSession.Until(() => share.ProfileAccessLinkUrl != null && share.Json?.Contains("/profile-access/") == true, 15000, "the access link");

            // The view's two first updates (created, appearing) may each ask for a link.
            var links = await session.ServerStore("profile_access_links");
            // Every link created, whatever their number, belongs to profile 2.
            Assert.All(links, l => Assert.Equal(2, (int)l["profile_id"]));
            Assert.Contains(links, l => (string)l["link"] == share.ProfileAccessLinkUrl);
            // The property and the JSON may hold different links, so each is only required to be
            // among those stored.
            Assert.Contains(links, l => (string)l["link"] == (string)JObject.Parse(share.Json)["profileAccessLinkUrl"]);
            // ConsoleOf captures what the share command prints.
            var printed = await AppSession.ConsoleOf(() => AppSession.Run(share.ShareProfileLinkCommand));
            Assert.Contains("[Share] Share Ixvabex Profile: " + share.ProfileAccessLinkUrl, printed);
        }

        [Fact]
        public async Task EveryProfileViewBeforeASyncReachesTheServer()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            // Logs that were already stored are counted first, so only the new ones are measured.
            var before = (await session.ServerStore("account_activity_logs")).Count;

            // The blocker holds sync back while the four profiles are opened, and sync can run
            // again once it is disposed.
            using (session.App.CreateSyncBlocker())
            {
                foreach (var id in new[] { 1, 2, 3, 4 })
                    await ((DashboardViewModel)session.Presenter.Tabs[0]).ShowProfile(id);
            }
            Assert.True((await session.App.PerformSyncAsync()).IsSuccess);

            // Each of the four views adds exactly one activity log.
            Assert.Equal(4, (await session.ServerStore("account_activity_logs")).Count - before);
        }
    }
}
