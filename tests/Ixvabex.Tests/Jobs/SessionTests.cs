/*
 * Walks the start of a test session: a standard user's Begin Testing goes through the test builder
 * to the step list, a coach goes straight to it, and a session code entered at sign-in or on a
 * profile sets the current baseline session. Later tests step from the list into instructions,
 * calibration and the sensor check. Motion readings are written to a CSV in the session's data
 * directory, and its path is passed through IXVABEX_MOTION_FILE, which Dispose clears after each
 * test. StandardUser and StartTestingAsync are internal so that ResultTests can reuse them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixvabex.Tests.Jobs
{
    /// <summary>
    /// Starting a test session: the test builder, a session code, the step list, the instructions
    /// and calibration before the first test, and the sensor check.
    /// </summary>
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// xUnit disposes the instance after each test, so a motion file set by one test is not
        /// picked up by the next.
        /// </summary>
        public void Dispose() => Environment.SetEnvironmentVariable("IXVABEX_MOTION_FILE", null);

        /// <summary>The seed coach as a standard user, whom BeginTestingProcess sends to the test builder.</summary>
        internal static void StandardUser(JObject seed) => seed["accounts"][0]["account_type_id"] = 1;

        /// <summary>Signed in, the profile's screen, Begin Testing, then the builder's Continue.</summary>
        internal static async Task<BaselineProcedureViewModel> StartTestingAsync(AppSession session, int profileId)
        {
            await session.SignInAsync();
            await session.Presenter.Tabs.OfType<DashboardViewModel>().First().ShowProfile(profileId);
            var profile = await session.WaitFor<ProfileViewModel>();
            await AppSession.Run(profile.BeginTestingProcessCommand);
            var builder = await session.WaitFor<TestBuilderViewModel>();
            // Called directly and awaited, so the step list is waited for only after the builder
            // has finished continuing.
            await builder.ContinueToTests();
            return await session.WaitFor<BaselineProcedureViewModel>();
        }

        /// <summary>Motion readings for the host's stand-in to replay, every 20 ms for the given time.</summary>
        private static void Motion(AppSession session, int ms, Func<int, string> reading)
        {
            var file = Path.Combine(session.DataDir, "motion.csv");
            // One line per 20 ms: 2000 ms gives 100 lines stamped 0, 20, … 1980, each followed by
            // a comma and the reading for that index. Integer division drops any remainder, so
            // 2010 ms also gives 100 lines.
            File.WriteAllLines(file, Enumerable.Range(0, ms / 20).Select(i => i * 20 + "," + reading(i)));
            Environment.SetEnvironmentVariable("IXVABEX_MOTION_FILE", file);
        }

        [Fact]
        public async Task BeginTestingOpensTheBuilderAndContinuesToTheProfilesProtocol()
        {
            using var session = await AppSession.StartAsync(editSeed: StandardUser);
            var procedure = await StartTestingAsync(session, 1);

            // Id stays 0 for a session started from the builder, whereas the code session in
            // ACodeTakenForAProfileOpensItsStepList has Id 1.
            Assert.Equal(1, session.App.CurrentBaselineSession.ProfileId);
            Assert.Equal(0, session.App.CurrentBaselineSession.Id);
            // Protocol 1: symptoms first, then its eight measures in order.
            Assert.Equal(new[] { "Symptoms Only", "Memory", "Inspection Time", "Number Counting", "Cued Stroop Touch", "Feet Together (EO)",
                "30-Second Chair Stand", "Shoulder Width Squat", "Active Head Rotation" }, procedure.TestSteps.Select(x => x.Description));
            // The builder has been removed from the navigation stack once the step list opens.
            Assert.DoesNotContain(session.Presenter.Stack, vm => vm is TestBuilderViewModel);
        }

        [Fact]
        public async Task ContinueWorksAfterTheNoProtocolWarningOnceAProtocolIsPicked()
        {
            using var session = await AppSession.StartAsync(editSeed: StandardUser);
            await session.SignInAsync();
            await session.Presenter.Tabs.OfType<DashboardViewModel>().First().ShowProfile(1);
            await AppSession.Run((await session.WaitFor<ProfileViewModel>()).BeginTestingProcessCommand);
            var builder = await session.WaitFor<TestBuilderViewModel>();
            // The builder's JSON arrives asynchronously, so the test polls for up to 15 s and
            // fails with the given label if it never comes.
            await AppSession.Until(() => builder.Json != null, 15000, "the builder JSON");
            // The builder's page sends its model back: first with no protocol, then with protocol 1.
            var json = JsonConvert.DeserializeObject<TestAndCodeBuilderJsonModel>(builder.Json);
            json.TestAndCodeBuilder.Protocol = null;
            await builder.UpdateTestBuilder(json.TestAndCodeBuilder);
            // The warning shows up in the console output captured around ContinueToTests, and the
            // step list does not open until a protocol is set.
            Assert.Contains("You must select a Protocol", await AppSession.ConsoleOf(() => builder.ContinueToTests()));

            // Single fails the test unless exactly one available protocol has id 1.
            json.TestAndCodeBuilder.Protocol = json.AvailableProtocols.Single(p => p.OrganizationProtocolId == 1);
            await builder.UpdateTestBuilder(json.TestAndCodeBuilder);
            await builder.ContinueToTests();

            await session.WaitFor<BaselineProcedureViewModel>();
        }

        [Fact]
        public async Task ACoachSkipsTheBuilderAndGoesToTheFixedMeasure()
        {
            // The seed is left as is, so the account is a coach, whom Begin Testing takes past the
            // builder.
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            await session.Presenter.Tabs.OfType<DashboardViewModel>().First().ShowProfile(1);
            await AppSession.Run((await session.WaitFor<ProfileViewModel>()).BeginTestingProcessCommand);

            var procedure = await session.WaitFor<BaselineProcedureViewModel>();
            // "Reaction Time" is not in protocol 1's list from the first test, so the coach gets a
            // different step list from the standard user for the same profile.
            Assert.Contains("Reaction Time", procedure.TestSteps.Select(x => x.Description));
            Assert.DoesNotContain(session.Presenter.Stack, vm => vm is TestBuilderViewModel);
        }

        [Fact]
        public async Task ASessionCodeAtSignInOpensANewProfileInTheCodesGroup()
        {
            using var session = await AppSession.StartAsync();
            var login = await session.WaitFor<LoginViewModel>();
            await AppSession.Run(login.TakeBaselineSessionCommand);
            var code = await session.WaitFor<BaselineCodeViewModel>();
            // Setting the code alone starts the lookup; no submit command is run.
            AppSession.Set(code, "Code", "TEAM1");

            await session.WaitFor<NewManageProfileViewModel>();
            Assert.Equal("TEAM1", session.App.CurrentBaselineSession.Code);
            Assert.Equal(1, session.App.CurrentBaselineSession.GroupId);
            // Protocols are in Realm afterward even though no one signed in during this test.
            Assert.NotEmpty(session.App.GetRealmInstance().All<OrganizationProtocol>().ToList());
        }

        [Fact]
        public async Task AnUnknownCodeShowsTheErrorAndEmptiesTheBoxes()
        {
            using var session = await AppSession.StartAsync();
            var login = await session.WaitFor<LoginViewModel>();
            await AppSession.Run(login.TakeBaselineSessionCommand);
            var code = await session.WaitFor<BaselineCodeViewModel>();
            AppSession.Set(code, "Code", "NOPE99");

            // Polls for up to 10 s for the invalid-code flag; by then the box is cleared to null,
            // no session is set and the code screen stays current.
            await AppSession.Until(() => code.IsCodeInvalid, 10000, "the code error");
            Assert.Null(code.Code);
            Assert.Null(session.App.CurrentBaselineSession);
            Assert.IsType<BaselineCodeViewModel>(session.Presenter.Current);
        }

        [Fact]
        public async Task ACodeTakenForAProfileOpensItsStepList()
        {
            using var session = await AppSession.StartAsync();
            await session.SignInAsync();
            await session.Presenter.Tabs.OfType<DashboardViewModel>().First().ShowProfile(2);
            var profile = await session.WaitFor<ProfileViewModel>();
            await profile.TakeCodeTest("TEAM1");

            var procedure = await session.WaitFor<BaselineProcedureViewModel>();
            // The code session carries Id 1, unlike the builder's 0, and is tied to the profile
            // whose screen was open rather than to a new one.
            Assert.Equal(1, session.App.CurrentBaselineSession.Id);
            Assert.Equal(2, session.App.CurrentBaselineSession.Profile.Id);
            // Nine steps, the same count as protocol 1's list in the first test.
            Assert.Equal(9, procedure.TestSteps.Count);
        }

        [Fact]
        public async Task NextOpensTheInstructionsAndCancelEndsTheSession()
        {
            using var session = await AppSession.StartAsync("y\n", StandardUser);
            var procedure = await StartTestingAsync(session, 1);
            await AppSession.Run(procedure.ShowNextCommand);
            var instructions = await session.WaitFor<TestInstructionsViewModel>();
            // Cancel on the instructions returns to the step list with the session still current;
            // only Dismiss there ends it and goes back to the profile.
            await AppSession.Run(instructions.CancelCommand);
            await session.WaitFor<BaselineProcedureViewModel>();
            await AppSession.Run(procedure.DismissCommand);

            await session.WaitFor<ProfileViewModel>();
            Assert.Null(session.App.CurrentBaselineSession);
        }

        [Fact]
        public async Task InstructionsLeadThroughCalibrationToTheFirstTest()
        {
            using var session = await AppSession.StartAsync(editSeed: StandardUser);
            // Protocol 1 holds movement tests, so calibration follows the instructions; a sensor
            // already at high accuracy passes the pre-check and goes on by itself.
            Motion(session, 2000, i => "0,0,-1,1,0,0,0,3");
            var procedure = await StartTestingAsync(session, 1);
            await AppSession.Run(procedure.ShowNextCommand);
            var instructions = await session.WaitFor<TestInstructionsViewModel>();
            await AppSession.Run(instructions.OkayCommand);
            var calibration = await session.WaitFor<HardwareCalibrationViewModel>();

            // OkayClicked is never sent in this test, so reaching Symptoms within 5000 ms shows
            // the pre-check moved on by itself.
            await session.WaitFor<SymptomsViewModel>(5000);
            Assert.Equal(HardwareCalibrationViewModel.CalibrationStatus.Calibrated, calibration.SensorCalibrationStatus);
        }

        [Fact]
        public async Task ALowAccuracySensorStaysUncalibratedUntilDone()
        {
            using var session = await AppSession.StartAsync(editSeed: StandardUser);
            // Same readings as the calibrated case except the last field, which is 1 instead of 3.
            Motion(session, 2000, i => "0,0,-1,1,0,0,0,1");
            var procedure = await StartTestingAsync(session, 1);
            await AppSession.Run(procedure.ShowNextCommand);
            await AppSession.Run((await session.WaitFor<TestInstructionsViewModel>()).OkayCommand);
            var calibration = await session.WaitFor<HardwareCalibrationViewModel>();

            await AppSession.Until(() => calibration.SensorCalibrationStatus == HardwareCalibrationViewModel.CalibrationStatus.Uncalibrated, 5000, "the pre-check");
            // The calibration screen stays current after the pre-check; only OkayClicked moves on
            // to Symptoms.
            Assert.Same(calibration, session.Presenter.Current);
            await calibration.OkayClicked();
            await session.WaitFor<SymptomsViewModel>();
        }

        [Fact]
        public async Task VerificationPassesOnAFlatStillDevice()
        {
            using var session = await AppSession.StartAsync(editSeed: StandardUser);
            // 4000 ms gives 200 readings, all with the same small values, so the device reads as
            // flat and still.
            Motion(session, 4000, i => "0.01,0.01,-1,1,0,0,0");
            var procedure = await StartTestingAsync(session, 1);
            await AppSession.Run(procedure.HardwareVerificationCommand);
            var verification = await session.WaitFor<HardwareVerificationViewModel>();
            // The same command runs the check and, once HasSucceeded is set and the button reads
            // Finish, leaves for the step list on its second run.
            await AppSession.Run(verification.RunVerificationCommand);

            Assert.True(verification.HasSucceeded);
            Assert.Equal("Finish", verification.NextButtonText);
            await AppSession.Run(verification.RunVerificationCommand);
            await session.WaitFor<BaselineProcedureViewModel>();
        }

        [Fact]
        public async Task VerificationFailsWhenTheDeviceMoves()
        {
            using var session = await AppSession.StartAsync(editSeed: StandardUser);
            // The first field flips on every 20 ms step: index 0 gives 0.3, index 1 gives -0.3,
            // and so on across the 200 readings.
            Motion(session, 4000, i => (i % 2 == 0 ? "0.3" : "-0.3") + ",0,-1,1,0,0,0");
            var procedure = await StartTestingAsync(session, 1);
            await AppSession.Run(procedure.HardwareVerificationCommand);
            var verification = await session.WaitFor<HardwareVerificationViewModel>();
            await AppSession.Run(verification.RunVerificationCommand);

            Assert.True(verification.HasAccelFailed);
            Assert.False(verification.HasSucceeded);
        }
    }
}
