/*
 * Drives the app through an in-process session to follow a test result after it is taken: saved
 * locally, uploaded with its score and data, kept pending with the network off, excluded and taken
 * off the baseline, and given notes. Each test starts its own AppSession, sometimes editing the
 * seed first, and the helpers reach each screen by waiting for its view model before acting on it.
 * Local state is read from the Realm instance and server state from the server's store, so most
 * tests compare the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixvabex.Tests.Jobs
{
    /// <summary>
    /// A result after the test: stored and uploaded, then viewed, excluded, taken off the baseline
    /// and given notes.
    /// </summary>
    public class ResultTests : IDisposable
    {
        /// <summary>
        /// xUnit disposes each test's class instance after the test, so clearing the variable here
        /// undoes the offline switch set in AResultSavedOfflineStaysPendingForSync before another
        /// test runs.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("IXVABEX_NETWORK", null);

        /// <summary>Profile 4's protocol (Readiness Check) with only its survey, for a standard user.</summary>
        private static void SurveyOnly(JObject seed)
        {
            SessionTests.StandardUser(seed);
            // ToList takes a copy first, so removing items does not change the sequence being
            // enumerated; only the item with measure 73 remains, which is the test_id the upload
            // test later expects.
            foreach (var item in seed["organization_protocols"][1]["received_items"].Where(x => (int)x["regulation_measure_id"] != 73).ToList())
                item.Remove();
        }

        /// <summary>Begins testing profile 4 and answers the survey the way its page posts it back.</summary>
        private static async Task<OrganizationSurveyViewModel> AnsweredSurveyAsync(AppSession session)
        {
            var procedure = await SessionTests.StartTestingAsync(session, 4);
            await AppSession.Run(procedure.ShowNextCommand);
            // With only the survey left in the protocol, the survey comes straight after the
            // instructions' Okay; in SessionTests a protocol with movement tests shows calibration
            // at this point instead.
            await AppSession.Run((await session.WaitFor<TestInstructionsViewModel>()).OkayCommand);
            var survey = await session.WaitFor<OrganizationSurveyViewModel>();
            var answered = JObject.Parse(survey.Json);
            // new JArray(2) holds the single answer id 2, which the upload test reads back as
            // Answers[0].SelectedAnswerIds[0] from the stored data, where the casing differs from
            // this posted JSON.
            answered["items"][0]["selectedAnswerIds"] = new JArray(2);
            survey.CompletedJson = answered.ToString();
            return survey;
        }

        /// <summary>The seed's test of profile 1 on its result screen, as the page reports it shown.</summary>
        private static async Task<ProfileTestViewModel> OpenSeedTestAsync(AppSession session)
        {
            await session.SignInAsync();
            await session.Presenter.Tabs.OfType<DashboardViewModel>().First().ShowProfile(1);
            await (await session.WaitFor<ProfileViewModel>()).ShowProfileTest(1);
            var result = await session.WaitFor<ProfileTestViewModel>();
            // Reports test 1 as the one shown, as the page would, so the actions and notes in the
            // tests below act on test 1.
            result.UpdateCurrentTest(1);
            return result;
        }

        private static async Task<JObject> ServerTestAsync(AppSession session, int id) =>
            (JObject)(await session.ServerStore("tests")).First(x => (int)x["id"] == id);

        [Fact]
        public async Task AFinishedSurveyIsStoredAndUploadedWithItsScore()
        {
            using var session = await AppSession.StartAsync(editSeed: SurveyOnly);
            var survey = await AnsweredSurveyAsync(session);
            await AppSession.Run(survey.NextCommand);

            await session.WaitFor<ProfileTestViewModel>();
            // The test for profile 4 is read once the result screen appears; a non-zero Id means
            // the server assigned one during upload, whereas in the offline case it stays 0.
            var test = session.App.GetRealmInstance().All<ProfileTest>().ToList().Single(x => x.ProfileId == 4);
            Assert.NotEqual(0, test.Id);
            Assert.False(test.IsIncomplete);
            var result = test.Results.Single();
            var server = await ServerTestAsync(session, test.Id);
            // The unique id is what ties the local record to the server's one.
            Assert.Equal(test.UniqueId, (string)server["unique_id"]);
            Assert.False((bool)server["is_incomplete"]);
            var serverResult = (JObject)server["test_results"].Single();
            Assert.Equal(73, (int)serverResult["test_id"]);
            // A zero score is left out of the upload (default values are not sent).
            Assert.Equal(result.Score, (double?)serverResult["score"] ?? 0);
            Assert.Equal(result.Data, (string)serverResult["data"]);
            Assert.Equal(2, (int)JObject.Parse(result.Data)["Answers"][0]["SelectedAnswerIds"][0]);
        }

        [Fact]
        public async Task AResultSavedOfflineStaysPendingForSync()
        {
            using var session = await AppSession.StartAsync(editSeed: SurveyOnly);
            var survey = await AnsweredSurveyAsync(session);
            // Set after the survey is answered and before Next, so only saving the result runs
            // without the network.
            Environment.SetEnvironmentVariable("IXVABEX_NETWORK", "none");
            await AppSession.Run(survey.NextCommand);

            await session.WaitFor<ProfileTestViewModel>();
            var test = session.App.GetRealmInstance().All<ProfileTest>().ToList().Single(x => x.ProfileId == 4);
            // No server id was assigned; instead the result is flagged for a later sync.
            Assert.Equal(0, test.Id);
            Assert.True(test.Results.Single().NeedsSync);
            Assert.DoesNotContain(await session.ServerStore("tests"), x => (int)x["profile_id"] == 4);
        }

        [Fact]
        public async Task AResultIsExcludedAndItsTestTakenOffTheBaselineOnTheServer()
        {
            // Action sheet: 4 = Remove from Baseline.
            using var session = await AppSession.StartAsync("4\n");
            var result = await OpenSeedTestAsync(session);
            // Marks result 1 as excluded; the call must return true before the actions sheet is
            // opened.
            Assert.True(await result.UpdateProfileTestResultsIsExcluded(new List<int> { 1 }, true, 1, 1));
            // Execute is not awaited, so the test polls the local flag for up to 5000 ms before
            // reading the server.
            result.ShowActionsCommand.Execute(null);

            await AppSession.Until(() => session.App.GetRealmInstance().All<ProfileTest>().First(x => x.Id == 1).IsNonBaseline, 5000, "the local flag");
            var server = await ServerTestAsync(session, 1);
            Assert.True((bool)server["test_results"][0]["is_excluded"]);
            Assert.True((bool)server["is_non_baseline"]);
            Assert.True(session.App.GetRealmInstance().All<ProfileTest>().First(x => x.Id == 1).Results.Single().IsExcluded);
        }

        [Fact]
        public async Task NotesAreSavedForSyncAndReachTheServer()
        {
            using var session = await AppSession.StartAsync();
            var result = await OpenSeedTestAsync(session);
            result.EditNotesCommand.Execute(null);
            var notes = await session.WaitFor<ProfileTestNotesViewModel>();
            AppSession.Set(notes, "Notes", "Felt dizzy after practice");
            // Saving returns to the result screen, which the next line waits for before Realm is
            // read.
            await AppSession.Run(notes.SaveCommand);

            await session.WaitFor<ProfileTestViewModel>();
            var test = session.App.GetRealmInstance().All<ProfileTest>().First(x => x.Id == 1);
            Assert.Equal("Felt dizzy after practice", test.Note);
            // The note is queued with the reason UpdateNote; the sync below then carries it to the
            // server's record of test 1.
            Assert.Contains("UpdateNote", test.UpSyncReasons);
            await session.App.PerformSyncAsync(false);
            Assert.Equal("Felt dizzy after practice", (string)(await ServerTestAsync(session, 1))["note"]);
        }
    }
}
