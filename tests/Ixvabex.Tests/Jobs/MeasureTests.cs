/*
 * Runs each kind of measure through the app's real test flow in a signed-in session and checks the
 * stored result locally, on the server and on the result screen. MeasureRun builds a test-builder
 * model for profile 1 and a chosen protocol, hands the selected measures to SportsProtocolService,
 * presses Next on the step list, and taps through instructions and calibration to the measure's
 * first screen. The tests then drive the view model as its view would, through commands and bound
 * properties. Motion readings are fed from a CSV file that the host replays. Each test then polls
 * for a result of its test id completed within the last three minutes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using MvvmCross;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixvabex.Tests.Jobs
{
    /// <summary>
    /// A measure as the test builder starts it: signed in, the seed's profile 1, the chosen measures
    /// under a protocol, the step list's Next, then the instructions (and calibration) up to the
    /// measure's first screen.
    /// </summary>
    internal static class MeasureRun
    {
        /// <summary>
        /// protocolId defaults to 2, and thenMeasureId defaults to 0, which adds no second measure
        /// unless a measure has that id.
        /// </summary>
        public static async Task<T> StartAsync<T>(AppSession session, int measureId, bool assessment = false, int protocolId = 2, int thenMeasureId = 0) where T : TestViewModel
        {
            await session.SignInAsync();
            var realm = session.App.GetRealmInstance();
            var builder = new TestAndCodeBuilderModel
            {
                Profile = realm.All<Profile>().First(x => x.Id == 1),
                Protocol = realm.All<OrganizationProtocol>().First(x => x.OrganizationProtocolId == protocolId),
                IsFullAssessment = assessment
            };
            // Sorting on a bool puts false first, so the main measure leads. For example,
            // measureId 64 and thenMeasureId 73 give the order [64, 73].
            var measures = realm.All<RegulationMeasure>().ToList().Where(x => x.RegulationMeasureId == measureId || x.RegulationMeasureId == thenMeasureId)
                .OrderBy(x => x.RegulationMeasureId != measureId).ToList();
            session.App.CurrentMeasures = measures;
            // The resolved ProtocolService is cast to the sports subclass, so a different
            // registration would throw an InvalidCastException here.
            var service = (SportsProtocolService)Mvx.IoCProvider.Resolve<ProtocolService>();
            // IsProceedingToTest must be true, because a refused start would otherwise leave the
            // test waiting for a screen that never comes.
            Assert.True((await service.ProceedToTestsFromTestBuilder(builder, measures, Mvx.IoCProvider.Resolve<IUserDialogs>())).IsProceedingToTest);
            var procedure = await session.WaitFor<BaselineProcedureViewModel>();
            await AppSession.Run(procedure.ShowNextCommand);
            return await FirstScreenAsync<T>(session);
        }

        /// <summary>Taps through the instructions (and calibration) up to the measure's first screen.</summary>
        public static async Task<T> FirstScreenAsync<T>(AppSession session) where T : TestViewModel
        {
            // Each pass waits for one of three screens: instructions are confirmed, calibration is
            // finished, and a screen of type T ends the loop. Any other screen makes Until time
            // out after its default 15 s.
            while (true)
            {
                await AppSession.Until(() => session.Presenter.Current is TestInstructionsViewModel || session.Presenter.Current is HardwareCalibrationViewModel || session.Presenter.Current is T);
                switch (session.Presenter.Current)
                {
                    case TestInstructionsViewModel instructions:
                        await AppSession.Run(instructions.OkayCommand);
                        break;
                    case HardwareCalibrationViewModel calibration:
                        // Done is tapped after the one-second pre-calibration has run out: its
                        // end stops the (shared) motion updates.
                        await Task.Delay(1100);
                        // The 1100 ms wait leaves 100 ms of margin past the one-second
                        // pre-calibration.
                        await calibration.OkayClicked();
                        break;
                    default:
                        return (T)session.Presenter.Current;
                }
            }
        }

        /// <summary>Starts the trial as the view's start button does.</summary>
        public static void Start(TestViewModel test) => test.StartTestCommand.Execute(null);

        /// <summary>Waits for a result of the test type stored on profile 1's test just taken, and returns it.</summary>
        public static async Task<ProfileTestResult> StoredResultAsync(AppSession session, int testId, int timeoutMs = 20000)
        {
            ProfileTestResult result = null;
            // Only results completed in the last three minutes count, so a result from before this
            // run cannot satisfy the wait.
            var since = DateTimeOffset.UtcNow.AddMinutes(-3);
            await AppSession.Until(() =>
            {
                var realm = session.App.GetRealmInstance();
                // Every test of profile 1 is searched, and the first result of the given test id
                // that is newer than since is returned.
                result = realm.All<ProfileTest>().ToList().Where(x => x.ProfileId == 1).SelectMany(x => x.Results)
                    .FirstOrDefault(x => x.TestId == testId && x.CompletedOn > since);
                return result != null;
            }, timeoutMs, "a stored result of test " + testId);
            return result;
        }

        /// <summary>Waits for the screen a finished run ends on: its result, on the result screen.</summary>
        public static Task ResultScreenAsync(AppSession session) =>
            AppSession.Until(() => session.Presenter.Current is AbstractProfileTestViewModel shown && shown.Json != null, 20000, "the result screen");

        /// <summary>Waits for an assessment's practice run to go on to the measure's first real run.</summary>
        public static Task RealRunAsync<T>(AppSession session) where T : TestViewModel =>
            AppSession.Until(() => session.Presenter.Current is T shown && !shown.TestBlueprint.MeasureBlueprint.IsPracticeSequence, 20000, "the real run");

        /// <summary>The server's copy of a stored result, once uploaded (and, with <paramref name="scored"/>, once it carries its score).</summary>
        public static async Task<JObject> ServerResultAsync(AppSession session, ProfileTestResult local, bool scored = false)
        {
            JObject found = null;
            await AppSession.Until(() =>
            {
                // The condition is synchronous, so the store request is blocked on with
                // GetAwaiter().GetResult() on each 50 ms poll.
                var tests = session.ServerStore("tests").GetAwaiter().GetResult();
                // A test without test_results contributes an empty array instead of null. The
                // local and server copies are matched on unique_id.
                found = tests.SelectMany(t => t["test_results"] ?? new JArray()).OfType<JObject>().FirstOrDefault(r => (string)r["unique_id"] == local.UniqueId);
                // With scored set, a present score that is JSON null does not count, so the wait
                // continues until the score is filled in.
                return found != null && (!scored || found["score"] is JValue { Type: not JTokenType.Null });
            }, 15000, "the server's copy of result " + local.UniqueId);
            return found;
        }

        /// <summary>
        /// Writes motion readings ("time_ms,x,y,z[,qw,qx,qy,qz]") for the host's motion stand-in to
        /// replay; disposing unsets them.
        /// </summary>
        public static IDisposable MotionFile(AppSession session, IEnumerable<string> lines)
        {
            // The file is written to the session's temporary data folder. The environment variable
            // is process-wide, which works only because test parallelization is disabled for the
            // assembly.
            var file = Path.Combine(session.DataDir, "motion.csv");
            File.WriteAllLines(file, lines);
            Environment.SetEnvironmentVariable("IXVABEX_MOTION_FILE", file);
            return new MotionSetting();
        }

        private sealed class MotionSetting : IDisposable
        {
            /// <summary>
            /// Setting the variable to null removes it, so a later test does not replay this file.
            /// </summary>
            public void Dispose() => Environment.SetEnvironmentVariable("IXVABEX_MOTION_FILE", null);
        }

        /// <summary>Readings every 10 ms from the first interval: still, then (from moveAtMs) a swing of 20 on every axis.</summary>
        public static string[] Readings(int untilMs, int moveAtMs = int.MaxValue) =>
            Enumerable.Range(1, untilMs / 10).Select(i => i * 10)
                .Select(t => string.Format(CultureInfo.InvariantCulture, "{0},{1},{1},{1},1,0,0,0", t, t >= moveAtMs ? 20.0 : 0.0)).ToArray();

        /// <summary>Adds a measure of one test to the seed.</summary>
        public static Action<JObject> WithMeasure(int measureId, int testId) => seed =>
        {
            ((JArray)seed["all_measures"]).Add(new JObject
            {
                ["id"] = measureId, ["regulation_measure_id"] = measureId, ["name"] = "Measure " + testId, ["description"] = "Measure " + testId,
                ["organization_id"] = 1, ["test_result_type_id"] = 1, ["is_active"] = true,
                ["received_tests"] = new JArray { new JObject { ["regulation_measure_test_id"] = measureId * 10, ["test_id"] = testId, ["test_order"] = 1 } }
            });
        };
    }

    /// <summary>
    /// Each test starts its own session and server, so stored results never carry over from one
    /// test to the next.
    /// </summary>
    public class MeasureTests
    {
        [Fact]
        public async Task SymptomsRatedAreStoredOnTheTest()
        {
            using var session = await AppSession.StartAsync();
            // Protocol 1 has symptoms on: the symptoms step comes first.
            var symptoms = await MeasureRun.StartAsync<SymptomsViewModel>(session, 64, protocolId: 1);
            symptoms.Symptoms[0].Score = 3;
            symptoms.Symptoms[4].Score = 2;
            // The scores are changed directly, so the command runs afterwards to recompute the
            // totals, as the view does when a symptom changes.
            symptoms.SymptomsChangedCommand.Execute(null);
            await AppSession.Run(symptoms.NextCommand);

            ProfileTest test = null;
            // The test polls for the first test of profile 1 that carries symptoms. The assignment
            // inside the condition keeps the match for later use.
            await AppSession.Until(() => (test = session.App.GetRealmInstance().All<ProfileTest>().ToList().FirstOrDefault(x => x.ProfileId == 1 && x.Symptoms != null)) != null);
            var stored = JObject.Parse(test.Symptoms);
            // Score sums the ratings (3 + 2 = 5), and total counts the two symptoms rated above
            // zero.
            Assert.Equal(5, (int)stored["score"]);
            Assert.Equal(2, (int)stored["total"]);
            // The server copy must hold the identical symptoms string under the same unique_id.
            await AppSession.Until(() => session.ServerStore("tests").GetAwaiter().GetResult()
                .Any(t => (string)t["unique_id"] == test.UniqueId && (string)t["symptoms"] == test.Symptoms), 15000, "the symptoms on the server");
        }

        [Fact]
        public async Task AnAssessmentAsksForSymptomsOnce()
        {
            using var session = await AppSession.StartAsync();
            // As an assessment, the run continues to measure 64's memory test after the symptoms
            // step.
            var symptoms = await MeasureRun.StartAsync<SymptomsViewModel>(session, 64, assessment: true, protocolId: 1);
            symptoms.Symptoms[0].Score = 1;
            symptoms.SymptomsChangedCommand.Execute(null);
            await AppSession.Run(symptoms.NextCommand);

            // Asked once, the symptoms step closes and the step list's Next goes on to Memory.
            await AppSession.Until(() => !session.Presenter.Stack.Contains(symptoms), 15000, "the symptoms to close");
            // No second symptoms screen may remain on the stack after the first closes.
            Assert.DoesNotContain(session.Presenter.Stack, vm => vm is SymptomsViewModel);
            // The step list stays on the stack under the closed screen, so its Next is pressed
            // directly.
            await AppSession.Run(session.Presenter.Stack.OfType<BaselineProcedureViewModel>().Single().ShowNextCommand);
            await MeasureRun.FirstScreenAsync<MemoryTestViewModel>(session);
        }

        [Fact]
        public async Task ASurveyStoresItsAnswers()
        {
            using var session = await AppSession.StartAsync();
            var survey = await MeasureRun.StartAsync<OrganizationSurveyViewModel>(session, 73);
            // The survey's Json is read only after the survey has started.
            MeasureRun.Start(survey);
            // The survey page posts the answered survey back ("questionAnswered").
            var answered = JObject.Parse(survey.Json);
            // The first item is answered with answer id 2.
            answered["items"][0]["selectedAnswerIds"] = new JArray(2);
            survey.CompletedJson = answered.ToString();
            await AppSession.Run(survey.NextCommand);

            var result = await MeasureRun.StoredResultAsync(session, 73);
            var answers = JObject.Parse(result.Data);
            // The stored Data uses PascalCase keys, unlike the camelCase JSON the page posts back.
            Assert.Equal(1, (int)answers["OrganizationSurveyId"]);
            Assert.Equal(2, (int)answers["Answers"][0]["SelectedAnswerIds"][0]);
            // The server's data field must equal the local Data string exactly.
            Assert.Equal(result.Data, (string)(await MeasureRun.ServerResultAsync(session, result))["data"]);
            await MeasureRun.ResultScreenAsync(session);
        }

        [Fact]
        public async Task MemoryScoresTheSequenceReachedAndTheLettersRecalled()
        {
            using var session = await AppSession.StartAsync();
            var memory = await MeasureRun.StartAsync<MemoryTestViewModel>(session, 64);
            var squares = new[] { memory.Square1Command, memory.Square2Command, memory.Square3Command, memory.Square4Command,
                memory.Square5Command, memory.Square6Command, memory.Square7Command, memory.Square8Command };
            // The first press starts the test, and the second is made only once IsTesting is true.
            await AppSession.Run(memory.ActionBtnCommand);
            await AppSession.Until(() => memory.IsTesting);
            await AppSession.Run(memory.ActionBtnCommand);
            // The letters to recall later are read after the second press.
            var letters = memory.DelayedRecallString;
            // The third press starts the square rounds, and its task finishes only after the
            // rounds have ended. The test therefore holds it and awaits it later.
            var round = AppSession.Run(memory.ActionBtnCommand);
            // Round 1: repeat the one square; round 2: a wrong square ends the working memory.
            await AppSession.Until(() => memory.WorkingMemoryEnabled && memory.Sequence.Length == 1);
            // Sequence holds the digits '1' to '8', and subtracting '1' gives the command's index:
            // '3' gives 2, which is Square3Command.
            await AppSession.Run(squares[memory.Sequence[0] - '1']);
            await AppSession.Until(() => memory.WorkingMemoryEnabled && memory.Sequence.Length == 2);
            // The tapped square always differs from the sequence's first square: index 1 if the
            // first is '1', else index 0.
            await AppSession.Run(squares[memory.Sequence[0] == '1' ? 1 : 0]);
            await round;
            AppSession.Set(memory, "DelayedRecallText1", letters[0].ToString());
            AppSession.Set(memory, "DelayedRecallText2", letters[1].ToString());
            // The third letter is entered in lower case, and the expected score of 25 still holds.
            AppSession.Set(memory, "DelayedRecallText3", letters[2].ToString().ToLower());
            await AppSession.Run(memory.ActionBtnCommand);

            var result = await MeasureRun.StoredResultAsync(session, 64);
            Assert.Equal(25, result.Score);
            // The server's score is read as a double and must equal the local score.
            Assert.Equal(25, (double)(await MeasureRun.ServerResultAsync(session, result))["score"]);
            await MeasureRun.ResultScreenAsync(session);
        }

        [Fact]
        public async Task InspectionTimePracticeStepsDownTheFramesAndIsScored()
        {
            using var session = await AppSession.StartAsync();
            // An assessment starts each measure with a practice run: 30, 15, 9, 3 and 1 frames.
            var trial = await MeasureRun.StartAsync<InspectionTimeTestViewModel>(session, 86, assessment: true);
            MeasureRun.Start(trial);
            // Five passes, one for each practice trial.
            for (var i = 0; i < 5; i++)
            {
                // Each trial is a new screen, started on its own; the view shows the stimulus.
                await AppSession.Until(() => session.Presenter.Current is InspectionTimeTestViewModel shown && shown.IsShowingStimulus);
                // Each trial is a new view model, so the current screen is read again on every
                // pass.
                trial = (InspectionTimeTestViewModel)session.Presenter.Current;
                // An ActionImageName of InspectionTimeLeft means the stimulus is on the left, and
                // the matching button is tapped.
                await AppSession.Run(trial.ActionImageName == "InspectionTimeLeft" ? trial.LeftBtnCommand : trial.RightBtnCommand);
            }

            var result = await MeasureRun.StoredResultAsync(session, 86);
            Assert.True(result.IsPractice);
            var trials = JObject.Parse(result.Data)["trials"];
            Assert.Equal(new[] { 30, 15, 9, 3, 1 }, trials.Select(t => (int)t["frameCount"]));
            // The ### format prints the score as a whole number, so 123.4 is shown as "123 ms".
            Assert.Equal($"{result.Score:###} ms", result.Display);
            // After the practice run, the same measure must reach a run that is not a practice
            // sequence.
            await MeasureRun.RealRunAsync<InspectionTimeTestViewModel>(session);
        }

        [Fact]
        public async Task InspectionTimeScoresTheWrongSideAfterAnEarlyTapAsAFailure()
        {
            using var session = await AppSession.StartAsync();
            var trial = await MeasureRun.StartAsync<InspectionTimeTestViewModel>(session, 86, assessment: true);
            MeasureRun.Start(trial);
            // IsTesting is true before the stimulus shows, which is when a tap counts as early.
            await AppSession.Until(() => trial.IsTesting);
            // A tap before the stimulus sends the trial back to its instructions.
            await AppSession.Run(trial.LeftBtnCommand);
            Assert.True(trial.IsShowingInstructions);
            // Its cancelled wait for the stimulus sets the instructions again 300 ms later.
            await Task.Delay(500);

            // The same view model is restarted, because an early tap does not move to a new
            // screen.
            MeasureRun.Start(trial);
            await AppSession.Until(() => trial.IsShowingStimulus);
            // The button opposite the stimulus's side is tapped.
            await AppSession.Run(trial.ActionImageName == "InspectionTimeLeft" ? trial.RightBtnCommand : trial.LeftBtnCommand);

            // The trial's own data records the wrong side as a failure.
            Assert.True((bool)JObject.Parse(trial.TrialData.Data)["isFailure"]);
        }

        [Fact]
        public async Task CuedStroopTouchPracticeScoresTheColoursTapped()
        {
            using var session = await AppSession.StartAsync();
            var stroop = await MeasureRun.StartAsync<CuedStroopTouchTestViewModel>(session, 77, assessment: true);
            // The practice run has four stimuli.
            Assert.Equal(4, stroop.StimulusSequence.Count);
            MeasureRun.Start(stroop);
            for (var i = 0; i < 4; i++)
            {
                await AppSession.Until(() => stroop.IsShowingStimulus);
                var colour = stroop.Stimulus.ColorAnswer;
                // One wrong colour, on the last stimulus.
                if (i == 3) colour = colour == CuedStroopColor.Red ? CuedStroopColor.Blue : CuedStroopColor.Red;
                // The colour is mapped to its button, with yellow as the remaining case.
                await AppSession.Run(colour == CuedStroopColor.Red ? stroop.RedButtonCommand : colour == CuedStroopColor.Blue ? stroop.BlueButtonCommand
                    : colour == CuedStroopColor.Green ? stroop.GreenButtonCommand : stroop.YellowButtonCommand);
            }

            var result = await MeasureRun.StoredResultAsync(session, 77);
            Assert.True(result.IsPractice);
            var trials = (JArray)JObject.Parse(result.Data)["trials"];
            // A trial without an isFailure field counts as not failed.
            Assert.Equal(new[] { false, false, false, true }, trials.Select(t => (bool?)t["isFailure"] ?? false));
            // The practice result's display is formatted from AltValue, not from Score.
            Assert.Equal($"{result.AltValue:###} ms", result.Display);
            Assert.NotNull(await MeasureRun.ServerResultAsync(session, result));
            await MeasureRun.RealRunAsync<CuedStroopTouchTestViewModel>(session);
        }

        [Fact]
        public async Task CuedStroopTouchScoresTheTappedTrialsAndCountsTheErrors()
        {
            using var session = await AppSession.StartAsync();
            var stroop = await MeasureRun.StartAsync<CuedStroopTouchTestViewModel>(session, 77);
            // The real run has 30 stimuli.
            Assert.Equal(30, stroop.StimulusSequence.Count);
            MeasureRun.Start(stroop);
            for (var i = 0; i < 30; i++)
            {
                await AppSession.Until(() => stroop.IsShowingStimulus);
                var colour = stroop.Stimulus.ColorAnswer;
                // Three wrong colours.
                if (i % 10 == 9) colour = colour == CuedStroopColor.Red ? CuedStroopColor.Blue : CuedStroopColor.Red;
                await AppSession.Run(colour == CuedStroopColor.Red ? stroop.RedButtonCommand : colour == CuedStroopColor.Blue ? stroop.BlueButtonCommand
                    : colour == CuedStroopColor.Green ? stroop.GreenButtonCommand : stroop.YellowButtonCommand);
            }

            var result = await MeasureRun.StoredResultAsync(session, 77);
            // Reaction times are stored in seconds, which is why the display multiplies the mean
            // by 1000.
            var times = JObject.Parse(result.Data)["trials"].Select(t => (double)t["reactionTime"]).ToArray();
            Assert.Equal(30, times.Length);
            // The display is the mean reaction time, in ms.
            Assert.Equal($"{times.Average() * 1000:###} ms", result.Display);
            // The error count is stored in DisplayData, not in Data.
            Assert.Equal(3, (int)JObject.Parse(result.DisplayData)["errors"]);
            Assert.True(result.Score > 0);
            // The stored score is recomputed from the same times and error count, to six decimal
            // places.
            Assert.Equal(Mobile.Core.Extensions.CalculationExtensions.GetCuedStroopScore(times, 3), result.Score, 6);
            Assert.Equal(result.Score, (double)(await MeasureRun.ServerResultAsync(session, result))["score"], 6);
            await MeasureRun.ResultScreenAsync(session);
        }

        [Fact]
        public async Task ReactionTimeV1AveragesFiveTrials()
        {
            // WithMeasure(903, 59) adds measure 903 with one test of id 59, whose
            // regulation_measure_test_id is 9030.
            using var session = await AppSession.StartAsync(editSeed: MeasureRun.WithMeasure(903, 59));
            // The stimulus comes 2-4 s after each trial starts; the motion at 4.3 s.
            using var motion = MeasureRun.MotionFile(session, MeasureRun.Readings(5000, 4300));
            var reaction = await MeasureRun.StartAsync<ReactionTestViewModel>(session, 903);
            MeasureRun.Start(reaction);

            // The wait is raised to 45 s because all five trials must run before the result is
            // stored.
            var result = await MeasureRun.StoredResultAsync(session, 59, 45000);
            Assert.Equal(5, JObject.Parse(result.DisplayData)["trials"].Count());
            // AltValue is in seconds, as the display's multiplication by 1000 shows.
            Assert.InRange(result.AltValue.Value, 0.2, 2.2);
            Assert.Equal($"{result.AltValue * 1000.0:###} ms", result.Display);
            Assert.NotNull(await MeasureRun.ServerResultAsync(session, result));
            await MeasureRun.ResultScreenAsync(session);
        }

        [Fact]
        public async Task BalanceScoresTheReadingsOfItsPoints()
        {
            // The seed edit sets num_points of measure 16's first test to 300.
            using var session = await AppSession.StartAsync(editSeed: seed => seed["all_measures"].First(m => (int)m["id"] == 16)["received_tests"][0]["num_points"] = 300);
            // There are 400 readings, covering 4 s at 10 ms each. Only x sways, as 0.05·sin(i/5),
            // while y stays at 0.02 and z at -1.
            using var motion = MeasureRun.MotionFile(session, Enumerable.Range(1, 400).Select(i => string.Format(CultureInfo.InvariantCulture,
                "{0},{1},0.02,-1,1,0,0,0", i * 10, 0.05 * Math.Sin(i / 5.0))));
            var balance = await MeasureRun.StartAsync<BalanceTestViewModel>(session, 16);
            MeasureRun.Start(balance);

            var result = await MeasureRun.StoredResultAsync(session, 16);
            // The stored record count equals num_points, even though the file holds 400 readings.
            Assert.Equal(300, JObject.Parse(result.Data)["accelRecords"].Count());
            Assert.True(result.Score > 0);
            Assert.Equal(result.Score, (double)(await MeasureRun.ServerResultAsync(session, result))["score"]);
            await MeasureRun.ResultScreenAsync(session);
        }

        [Fact]
        public async Task BalanceIsRetriedWhenThePhoneIsLookedAt()
        {
            using var session = await AppSession.StartAsync(editSeed: seed => seed["all_measures"].First(m => (int)m["id"] == 16)["received_tests"][0]["num_points"] = 300);
            // A fast turn about X at 1 s: the phone lifted off the chest to look at it.
            using var motion = MeasureRun.MotionFile(session, Enumerable.Range(1, 400).Select(i => string.Format(CultureInfo.InvariantCulture,
                "{0},{1},0,0,1,0,0,0", i * 10, i >= 100 ? 2.0 : 0.0)));
            var balance = await MeasureRun.StartAsync<BalanceTestViewModel>(session, 16);
            MeasureRun.Start(balance);

            // The trial is voided back to its instructions with ErrorOnTest set, within 10 s.
            await AppSession.Until(() => balance.IsShowingInstructions && balance.ErrorOnTest, 10000, "the trial to be voided");
            // The balance screen is still the same instance, so no retry screen was opened.
            Assert.Same(balance, session.Presenter.Current);
            // No result of test 16 is stored locally.
            Assert.DoesNotContain(session.App.GetRealmInstance().All<ProfileTest>().ToList().SelectMany(x => x.Results), r => r.TestId == 16);
        }

        [Fact]
        public async Task HeadRotationScoresTwentySecondsToTheMetronome()
        {
            using var session = await AppSession.StartAsync();
            // There are 2300 readings, covering 23 s at 10 ms each.
            using var motion = MeasureRun.MotionFile(session, Enumerable.Range(1, 2300).Select(i => string.Format(CultureInfo.InvariantCulture,
                "{0},{1},0.01,-1,1,0,0,0", i * 10, 0.1 * Math.Sin(i / 10.0))));
            var head = await MeasureRun.StartAsync<CobaltHeadRotationTestViewModel>(session, 81);
            MeasureRun.Start(head);

            // The timeout is 40 s because the run and its readings take longer than the default
            // wait.
            var result = await MeasureRun.StoredResultAsync(session, 81, 40000);
            var data = JObject.Parse(result.Data);
            // The data holds 40 beep timestamps.
            Assert.Equal(40, data["beepTimeStamps"].Count());
            Assert.True(data["motionData"].Count() > 1000);
            Assert.True(result.Score > 0);
            Assert.NotNull(await MeasureRun.ServerResultAsync(session, result));
            await MeasureRun.ResultScreenAsync(session);
        }

        [Fact]
        public async Task SquatRecordsThirtySecondsOfReadings()
        {
            using var session = await AppSession.StartAsync();
            // Readings(36000) gives 3600 still readings, covering 36 s.
            using var motion = MeasureRun.MotionFile(session, MeasureRun.Readings(36000));
            var squat = await MeasureRun.StartAsync<FunctionalSquatTestViewModel>(session, 68);
            MeasureRun.Start(squat);

            var result = await MeasureRun.StoredResultAsync(session, 68, 45000);
            var data = JObject.Parse(result.Data);
            // testStartedTime must be set, not JSON null.
            Assert.NotEqual(JTokenType.Null, data["testStartedTime"].Type);
            Assert.True(data["motionData"].Count() > 2500);
            Assert.NotNull(await MeasureRun.ServerResultAsync(session, result));
            await MeasureRun.ResultScreenAsync(session);
        }
    
        [Fact]
        public async Task ArmsExtendedScoresWobbleAndSweepOverFourteenBeats()
        {
            // WithMeasure(905, 78) adds measure 905 with one test of id 78.
            using var session = await AppSession.StartAsync(editSeed: MeasureRun.WithMeasure(905, 78));
            // There are 2600 readings, covering 26 s, with a sway on the first axis. The
            // orientation is cos and sin of i/300 in its first and last components, which is a
            // slow turn about z.
            using var motion = MeasureRun.MotionFile(session, Enumerable.Range(1, 2600).Select(i => string.Format(CultureInfo.InvariantCulture,
                "{0},{1},0.02,-1,{2},0,0,{3}", i * 10, 0.1 * Math.Sin(i / 15.0), Math.Cos(i / 300.0), Math.Sin(i / 300.0))));
            var arms = await MeasureRun.StartAsync<CobaltArmsExtendedTestViewModel>(session, 905);
            MeasureRun.Start(arms);

            var result = await MeasureRun.StoredResultAsync(session, 78, 40000);
            Assert.Equal(14, JObject.Parse(result.Data)["beepTimeStamps"].Count());
            var display = JObject.Parse(result.DisplayData);
            // The score is the mean of the wobble and sweep scores, each clamped at 0: a wobble of
            // 80 and a sweep of -10 give (80 + 0) / 2 = 40.
            Assert.Equal((Math.Max((double)display["wobbleScore"], 0) + Math.Max((double)display["sweepScore"], 0)) / 2, result.Score, 6);
            Assert.NotNull(await MeasureRun.ServerResultAsync(session, result));
            await MeasureRun.ResultScreenAsync(session);
        }

        [Fact]
        public async Task ObjectTrackingRetriesALevelAndCountsTheTargetsFound()
        {
            // WithMeasure(904, 65) adds measure 904 with one test of id 65.
            using var session = await AppSession.StartAsync(editSeed: MeasureRun.WithMeasure(904, 65));
            var tracking = await MeasureRun.StartAsync<MultipleObjectTrackingTestViewModel>(session, 904);
            // Level 1 missed, then its retry (a new screen, started from its instructions) found: the test ends.
            foreach (var found in new[] { false, true })
            {
                // The first pass takes the first tracking screen. The second pass waits for a new
                // instance, the retry, to replace it.
                await AppSession.Until(() => session.Presenter.Current is MultipleObjectTrackingTestViewModel shown && (!found || shown != tracking));
                tracking = (MultipleObjectTrackingTestViewModel)session.Presenter.Current;
                MeasureRun.Start(tracking);
                await AppSession.Until(() => tracking.ShouldCirclesMove, 15000, "the circles to move");
                var circles = new[] { tracking.Circle1Command, tracking.Circle2Command, tracking.Circle3Command, tracking.Circle4Command,
                    tracking.Circle5Command, tracking.Circle6Command, tracking.Circle7Command, tracking.Circle8Command };
                // The view calls this when its animation ends.
                await tracking.MovementFinished();
                // Sequence[0] is a digit character, and subtracting '1' turns it into a command
                // index from 0 to 7.
                var target = tracking.Sequence[0] - '1';
                // A miss taps the next circle, wrapping at 8: a target index of 7 taps index (7 +
                // 1) % 8 = 0.
                await AppSession.Run(circles[found ? target : (target + 1) % 8]);
            }

            var result = await MeasureRun.StoredResultAsync(session, 65);
            // One target found on the retry gives the display "1 Correct" and a score of 82.5.
            Assert.Equal("1 Correct", result.Display);
            Assert.Equal(82.5, result.Score);
            Assert.NotNull(await MeasureRun.ServerResultAsync(session, result));
            await MeasureRun.ResultScreenAsync(session);
        }
    }
}
