/*
 * Drives four timed tests through a running app session, from starting the measure to the stored
 * result. Each test starts a measure with MeasureRun.StartAsync and then MeasureRun.Start, and
 * feeds it input as taps, Done commands or a motion-reading file. It then reads the stored result
 * by measure id and checks its JSON data, score and display. It also fetches the server's copy of
 * that result. The motion file is held by a using declaration, so it stays in place for the whole
 * test and is released along with the session.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixvabex.Tests.Jobs
{
    /// <summary>
    /// The four test view models that the first commit lacked, each run from its measure to the result
    /// TestingService compiles and stores.
    /// </summary>
    public class NewTestViewModelTests
    {
        [Fact]
        public async Task NumberCountingTimesTheCountAndItsErrors()
        {
            using var session = await AppSession.StartAsync();
            var counting = await MeasureRun.StartAsync<NumberCountingTestViewModel>(session, 72);
            MeasureRun.Start(counting);
            // Taps are sent only once the countdown state reports running with empty display text.
            await AppSession.Until(() => counting.IsCountingDown && counting.CountdownDisplay == "");
            // Square positions are the value's index in Sequence plus one. Tapping 2 before 1 is
            // refused, and that refusal is the single error counted later.
            Assert.False(await counting.SquareClicked(counting.Sequence.IndexOf(2) + 1, 2));
            for (var n = 1; n <= 15; n++)
                Assert.True(await counting.SquareClicked(counting.Sequence.IndexOf(n) + 1, n));

            var result = await MeasureRun.StoredResultAsync(session, 72);
            var data = JObject.Parse(result.Data);
            Assert.Equal(1, (int)data["errorCount"]);
            // Sixteen selections are the refused tap plus the fifteen accepted ones, so refused
            // taps are kept in the list.
            Assert.Equal(16, ((JArray)data["selectionList"]).Count);
            // The score is the completion time in seconds rounded to two places, e.g. 8456 ms
            // gives 8.46.
            Assert.Equal(Math.Round((double)data["millisecondsToComplete"] / 1000.0, 2), result.Score);
            // With scored: true the server's copy carries a score, and it must match the local
            // one.
            Assert.Equal(result.Score, (double)(await MeasureRun.ServerResultAsync(session, result, scored: true))["score"]);
            await MeasureRun.ResultScreenAsync(session);
        }

        [Fact]
        public async Task NeuromotorTriangleIsTracedInTwoStepsWithTheReadings()
        {
            // The view model runs under measure 900, but the result is stored and looked up under
            // 69.
            using var session = await AppSession.StartAsync(editSeed: MeasureRun.WithMeasure(900, 69));
            using var motion = MeasureRun.MotionFile(session, MeasureRun.Readings(5000, 1000));
            var neuromotor = await MeasureRun.StartAsync<NeuromotorTestViewModel>(session, 900);
            MeasureRun.Start(neuromotor);
            await AppSession.Until(() => neuromotor.IsShowingStimulus);
            // The view's first frame after the shape appeared.
            neuromotor.CurrentTrialRefreshAdjustmentMs = 16;
            neuromotor.CurrentTrialRefreshCaptured = true;
            // The waits of 0.5 s and 0.8 s before the two Done presses add to 1.3 s, which the 1.2
            // s lower score bound allows for.
            await Task.Delay(500);
            await AppSession.Run(neuromotor.DoneCommand);
            Assert.True(neuromotor.TriangleStep1Complete);
            await Task.Delay(800);
            await AppSession.Run(neuromotor.DoneCommand);

            var result = await MeasureRun.StoredResultAsync(session, 69);
            var data = JObject.Parse(result.Data);
            Assert.Equal((double)data["timeToComplete"], result.Score);
            Assert.InRange(result.Score, 1.2, 5);
            // The first step's completion time must be recorded, not left null.
            Assert.NotEqual(JTokenType.Null, data["triangleStep1CompletedOn"].Type);
            Assert.NotEmpty(data["motionData"]);
            Assert.NotNull(await MeasureRun.ServerResultAsync(session, result));
            await MeasureRun.ResultScreenAsync(session);
        }

        [Fact]
        public async Task SitToStandRecordsThirtySecondsCountsFromThemAndGoesOnToTheNextStep()
        {
            using var session = await AppSession.StartAsync();
            // Stand and sit every 3 s: the vertical reading swings around 1 g.
            using var motion = MeasureRun.MotionFile(session, Enumerable.Range(1, 3300).Select(i => string.Format(CultureInfo.InvariantCulture,
                "{0},0,0,{1},1,0,0,0", i * 10, 1 + 0.5 * Math.Sin(i * 10 * 2 * Math.PI / 3000))));
            // The seed's 30-Second Chair Stand (measure 79), then its squat.
            var sitToStand = await MeasureRun.StartAsync<SitToStandTestViewModel>(session, 79, thenMeasureId: 68);
            MeasureRun.Start(sitToStand);

            // The longer 45 s limit covers the 30 s recording plus saving.
            var result = await MeasureRun.StoredResultAsync(session, 79, 45000);
            var data = JObject.Parse(result.Data);
            var display = JObject.Parse(result.DisplayData);
            // The readings are 10 ms apart, so 30 s of recording holds about 3000 of them, well
            // over 2000.
            Assert.True(((JArray)data["motionData"]).Count > 2000);
            // Ten swings in the 30 s recorded.
            Assert.InRange(result.Score, 8, 10);
            Assert.Equal((int)display["sit_to_stand_count"], result.Score);
            // Profile 1 is 70 in tall.
            Assert.Equal(1.778, (double)display["height_meters"], 3);
            Assert.NotNull(await MeasureRun.ServerResultAsync(session, result));
            // The finished measure closes its screen; the step list's Next goes on to the squat.
            await AppSession.Until(() => !session.Presenter.Stack.Contains(sitToStand), 15000, "the sit-to-stand to close");
            // Exactly one baseline procedure must be on the stack, and its Next command moves on.
            await AppSession.Run(session.Presenter.Stack.OfType<BaselineProcedureViewModel>().Single().ShowNextCommand);
            await MeasureRun.FirstScreenAsync<FunctionalSquatTestViewModel>(session);
        }

        [Fact]
        public async Task ReactionTimeV2AveragesFiveTrials()
        {
            using var session = await AppSession.StartAsync(editSeed: MeasureRun.WithMeasure(902, 104));
            // Each trial replays the readings from its start: the stimulus comes after 2-4 s, the
            // motion at 4.3 s (or the trial times out 2 s after the stimulus).
            using var motion = MeasureRun.MotionFile(session, MeasureRun.Readings(5000, 4300));
            var reaction = await MeasureRun.StartAsync<ReactionTestViewModel_New>(session, 902);
            MeasureRun.Start(reaction);

            // The model was started as measure 902, and its result is stored under 104.
            var result = await MeasureRun.StoredResultAsync(session, 104, 45000);
            var trials = (JArray)JObject.Parse(result.Data)["trials"];
            Assert.Equal(5, trials.Count);
            Assert.All(trials, t => Assert.InRange((double)t["reactionTime"], 0.2, 2.2));
            Assert.InRange(result.AltValue.Value, 0.2, 2.2);
            // The display is the average in milliseconds with the "###" format, e.g. 0.5123 s
            // gives "512 ms".
            Assert.Equal($"{result.AltValue * 1000.0:###} ms", result.Display);
            Assert.NotNull(await MeasureRun.ServerResultAsync(session, result));
            await MeasureRun.ResultScreenAsync(session);
        }
    }
}
