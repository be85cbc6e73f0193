/*
 * Drives the code screens of a signed-in session from start to finish and checks each outcome on
 * the view models and in the API server's store, which is read through its debug endpoint. Each
 * test starts its own AppSession with the console dialog answers it needs and signs in the seed
 * coach. The helpers then reach the screen under test: they open the Codes tab, open the seed code
 * TEAM1 from its list entry, or prepare the builder for a group code. The tests rely on the seed
 * holding one baseline session with id 1. A new code is therefore found as the entry whose id is
 * not 1, and a refused save is shown by the store still holding a single entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixvabex.Tests.Jobs
{
    /// <summary>Jobs 28-32 (codes) and job 20's rule on a code of another organization.</summary>
    public class CodeTests
    {
        // The Codes tab, once its list has loaded from the server.
        private static async Task<SessionsViewModel> OpenCodesAsync(AppSession session)
        {
            // The tab is selected before Tabs[2] is read. The test then polls SessionsJson because
            // it stays null until the list has arrived.
            session.Presenter.SelectTab(2);
            var codes = (SessionsViewModel)session.Presenter.Tabs[2];
            await AppSession.Until(() => codes.SessionsJson != null, 15000, "the codes list");
            return codes;
        }

        // The Codes view opens a code with the list entry it was given.
        private static async Task<SessionDetailViewModel> OpenTeamCodeAsync(AppSession session)
        {
            var codes = await OpenCodesAsync(session);
            // Single throws unless exactly one listed entry has the code TEAM1, so a missing or
            // duplicated seed code fails here rather than on a later screen.
            var entry = JArray.Parse(codes.SessionsJson).Single(s => (string)s["code"] == "TEAM1");
            // The raw JSON entry is converted to the SessionModel the view would pass, and the
            // helper then waits for the detail screen to be on top.
            await codes.ShowSession(entry.ToObject<SessionModel>());
            return await session.WaitFor<SessionDetailViewModel>();
        }

        // The builder's page sends its model back ("saveBuilder") before Save runs SaveCode.
        private static async Task<CodeBuilderViewModel> GroupCodeBuilderAsync(AppSession session, int groupId)
        {
            var codes = await OpenCodesAsync(session);
            // The action dialog reads its choice from the session's dialog answers, so callers
            // must start the session with the answer that picks Create Group Code.
            await AppSession.Run(codes.ShowActionsCommand);
            var builder = await session.WaitFor<CodeBuilderViewModel>();
            // The builder's JSON is filled in after the screen appears, and deserializing it
            // before then would fail on null.
            await AppSession.Until(() => builder.Json != null, 15000, "the builder JSON");
            // The JSON wraps the model in a TestAndCodeBuilder property. The test edits the
            // unwrapped model and hands it back as the page's saveBuilder message does.
            var model = JsonConvert.DeserializeObject<TestAndCodeBuilderJsonModel>(builder.Json).TestAndCodeBuilder;
            model.IsFullAssessment = true;
            // A group id of 0 leaves the code without a group, which is the case
            // AGroupCodeWithoutAGroupIsRefused relies on.
            model.Code.GroupId = groupId;
            await builder.UpdateTestBuilder(model);
            return builder;
        }

        [Fact]
        public async Task TheCodesTabListsTheOrganizationsCodesFromTheServer()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();

            var codes = await OpenCodesAsync(session);

            // Assert.Single both checks that the list holds exactly one code and returns that code
            // for the field checks.
            var entry = Assert.Single(JArray.Parse(codes.SessionsJson));
            Assert.Equal("TEAM1", (string)entry["code"]);
            Assert.Equal("Sports Baseline", (string)entry["protocolName"]);
        }

        [Fact]
        public async Task SavingAGroupCodeCreatesItOnTheServerAndOpensItsDetail()
        {
            // Codes actions: 1 = Create Group Code.
            using var session = await AppSession.StartAsync("1\n");
            await session.SignInAsync();
            // The record that SaveCode creates is expected to carry group 2 as its group_id.
            var builder = await GroupCodeBuilderAsync(session, 2);

            await builder.SaveCode();

            var detail = await session.WaitFor<SessionDetailViewModel>();
            // The seed's own code has id 1, so the only other entry is the one just saved.
            var created = (await session.ServerStore("baseline_sessions")).Single(s => (int)s["id"] != 1);
            Assert.Equal(2, (int)created["group_id"]);
            // The enum value is compared as an int because the store returns plain JSON numbers.
            Assert.Equal((int)BaselineSessionTypes.TeamBaselineAssessment, (int)created["baseline_session_type_id"]);
            Assert.Equal(1, (int)created["organization_id"]);
            // The detail screen fills SessionJson after it is shown, so the test waits before
            // comparing the code the server generated.
            await AppSession.Until(() => detail.SessionJson != null, 15000, "the code JSON");
            Assert.Equal((string)created["code"], (string)JObject.Parse(detail.SessionJson)["code"]);
        }

        [Fact]
        public async Task AnAtHomeCodeForAPickedProfileIsCreatedOnTheServerAndOpensItsDetail()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            // Tabs[3] is the More tab. Its at-home list offers CreateSessionCommand, which leads
            // to the builder.
            await AppSession.Run(((MoreViewModel)session.Presenter.Tabs[3]).ShowAtHomeTestSessionsCommand);
            await AppSession.Run((await session.WaitFor<BaselineSessionsViewModel>()).CreateSessionCommand);
            var builder = await session.WaitFor<CodeBuilderViewModel>();
            // The profile picker is opened from the builder. Choosing profile 2 there returns to a
            // builder screen, and the test keeps saving through the instance it already holds.
            await builder.GoToProfilesList();
            await (await session.WaitFor<ProfilesViewModel>()).HandleProfileSelected(new ProfileListModel { Id = 2 });
            await session.WaitFor<CodeBuilderViewModel>();

            await builder.SaveCode();

            var detail = await session.WaitFor<SessionDetailViewModel>();
            var created = (await session.ServerStore("baseline_sessions")).Single(s => (int)s["id"] != 1);
            // A code for a picked profile is stored with that profile's id rather than a group id.
            Assert.Equal(2, (int)created["profile_id"]);
            await AppSession.Until(() => detail.SessionJson != null, 15000, "the code JSON");
            Assert.Equal((string)created["code"], (string)JObject.Parse(detail.SessionJson)["code"]);
        }

        [Fact]
        public async Task AGroupCodeWithoutAGroupIsRefused()
        {
            using var session = await AppSession.StartAsync("1\n");
            await session.SignInAsync();
            // Group id 0 means no group is chosen, and the save is expected to stop before any
            // call to the server.
            var builder = await GroupCodeBuilderAsync(session, 0);

            // The refusal is shown as an alert that the host prints to the console, so the test
            // captures the console output while SaveCode runs.
            var printed = await AppSession.ConsoleOf(() => builder.SaveCode());

            Assert.Contains("Please select a Group", printed);
            // Assert.Same confirms that no navigation happened and the same builder is still on
            // top.
            Assert.Same(builder, session.Presenter.Current);
            // The store still holds only the seed's code, so nothing was created on the server.
            Assert.Single(await session.ServerStore("baseline_sessions"));
        }

        [Fact]
        public async Task ChangingACodesEndDateUpdatesTheServer()
        {
            // The date is a local day 30 days ahead. It is written as yyyy-MM-dd on the second
            // dialog answer line, after the action choice.
            var day = DateTime.Today.AddDays(30);
            // Code actions: 1 = Change End Date, then the date.
            using var session = await AppSession.StartAsync("1\n" + day.ToString("yyyy-MM-dd") + "\n");
            await session.SignInAsync();
            var detail = await OpenTeamCodeAsync(session);

            await AppSession.Run(detail.ShowActionsCommand);

            // Until takes a synchronous condition, so the store call is blocked on with Result.
            // The stored ends_on is converted to local time before its date is compared with the
            // local day the dialog was given.
            await AppSession.Until(() => session.ServerStore("baseline_sessions").Result.Single()["ends_on"].Value<DateTime>().ToLocalTime().Date == day,
                15000, "the new end date on the server");
        }

        [Fact]
        public async Task ExcludingAResultFromACodeUpdatesTheServerAndTheStore()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            var detail = await OpenTeamCodeAsync(session);

            // The method's returned flag must be true. The change is then checked in both places
            // it should land: on the server and in the local store.
            Assert.True(await detail.UpdateProfileTestResultsIsExcluded(new List<int> { 1 }, true, 1, 1));

            // The seed's single test is expected to hold a single result, and both Single calls
            // fail otherwise.
            var result = (await session.ServerStore("tests")).Single()["test_results"].Single();
            Assert.True((bool)result["is_excluded"]);
            // The local check reads profile test 1 from the app's Realm, proving that the change
            // is stored locally as well as on the server.
            Assert.True(session.App.GetRealmInstance().All<ProfileTest>().First(t => t.Id == 1).Results.Single().IsExcluded);
        }

        [Fact]
        public async Task ShareCodeSharesTheCodesLink()
        {
            // Code actions: 2 = Share Code.
            using var session = await AppSession.StartAsync("2\n");
            await session.SignInAsync();
            var detail = await OpenTeamCodeAsync(session);
            await AppSession.Run(detail.ShowActionsCommand);
            var share = await session.WaitFor<ShareCodeViewModel>();

            var printed = await AppSession.ConsoleOf(() => AppSession.Run(share.ShareCodeLinkCommand));

            // The pattern accepts any host but fixes the share prefix, the path and the TEAM1
            // query value.
            Assert.Matches(@"\[Share\] Share Ixvabex Code: https://\S+/gotoapp/takebaseline\?baselineCode=TEAM1", printed);
        }

        [Fact]
        public async Task BaselineSessionsListsTheOpenGroupCodes()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            var more = (MoreViewModel)session.Presenter.Tabs[3];

            await AppSession.Run(more.ShowBaselineSessionsCommand);

            var list = await session.WaitFor<BaselineSessionsViewModel>();
            // HasData is polled because the list fills asynchronously after the screen appears.
            await AppSession.Until(() => list.HasData, 15000, "the sessions");
            Assert.Equal("TEAM1", Assert.Single(list.Sessions).Code);
            // The null-conditional lets a code without a group fail on the equality check rather
            // than with a NullReferenceException.
            Assert.Equal("Varsity Soccer", list.Sessions[0].Group?.Name);
        }

        [Fact]
        public async Task ACodeOfAnotherOrganizationIsRefused()
        {
            // The seed edit replaces account_profiles with a single link from account 1 to profile
            // 1. It also adds a second session, OTHER1, that belongs to organization 2.
            using var session = await AppSession.StartAsync("", seed =>
            {
                seed["account_profiles"] = new JArray(new JObject { ["id"] = 1, ["account_id"] = 1, ["profile_id"] = 1 });
                ((JArray)seed["baseline_sessions"]).Add(new JObject
                {
                    ["id"] = 2, ["code"] = "OTHER1", ["organization_id"] = 2, ["baseline_session_type_id"] = 8,
                    ["session_unique_id"] = "9b1e4c20-0000-4000-8000-000000000002", ["ends_on"] = "2030-01-01T00:00:00Z"
                });
            });
            await session.SignInAsync();
            // Tabs[0] is the dashboard, which opens profile 1 and leads to the take-baseline
            // action.
            await ((DashboardViewModel)session.Presenter.Tabs[0]).ShowProfile(1);
            var profile = await session.WaitFor<ProfileViewModel>();
            await AppSession.Run(profile.TakeBaselineSessionCommand);
            var enterCode = await session.WaitFor<BaselineCodeViewModel>();

            // Setting Code as a binding would, with no command, is enough to start the lookup, so
            // the test only waits for its outcome.
            AppSession.Set(enterCode, "Code", "OTHER1");

            await AppSession.Until(() => enterCode.ErrorMessage != null, 15000, "the refusal");
            Assert.Equal("This Session Code belongs to a different organization. Please log out to use this code.", enterCode.ErrorMessage);
            // CurrentBaselineSession stays null, so the refused code is never taken up as the
            // current session.
            Assert.Null(session.App.CurrentBaselineSession);
        }
    }
}
