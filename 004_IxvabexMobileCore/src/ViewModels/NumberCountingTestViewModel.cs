using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Models.TestData;

namespace Ixvabex.Mobile.Core.ViewModels
{
    /// <summary>
    /// Number counting: a grid of squares shows the numbers of Sequence in shuffled places, and the
    /// numbers are tapped in counting order (forwards, backwards or by 3s). The trial records every
    /// tap, the errors and the time to complete.
    /// </summary>
    public class NumberCountingTestViewModel : TestViewModel
    {
        private readonly NumberCountingType _countingType;
        private List<int> _countingOrder;
        private int _nextIndex;
        private bool _isCounting;
        private DateTime? _startedOn;
        private List<NumberCountingSelectionModel> _selectionList = new List<NumberCountingSelectionModel>();

        /// <summary>
        /// The grid size, from the test: 15, 20 or 24 squares.
        /// </summary>
        public NumberCountingType NumberCountingType { get; }

        /// <summary>
        /// The number shown on each square; index 0 is square 1.
        /// </summary>
        public List<int> Sequence { get; }

        public string BaseSquareImageName => "SquareGrey";
        public string CorrectSquareImageName => "SquareGreen";
        public string IncorrectSquareImageName => "SquareRed";

        public NumberCountingTestViewModel(Tests testType, int regulationMeasureId, NumberCountingType type) : base(testType, regulationMeasureId)
        {
            _countingType = type;
            HasVueInstructions = true;

            var squareCount = 15;
            NumberCountingType = NumberCountingType.NumberCounting15;
            if (testType == Tests.NumberCounting20)
            {
                squareCount = 20;
                NumberCountingType = NumberCountingType.NumberCounting20;
            }
            else if (testType == Tests.NumberCounting24)
            {
                squareCount = 24;
                NumberCountingType = NumberCountingType.NumberCounting24;
            }

            // Counting by 3s uses 3, 6, 9...; the others use 1 to the square count, counted down
            // when backwards.
            var step = type == NumberCountingType.SkipCountBy3 ? 3 : 1;
            _countingOrder = Enumerable.Range(1, squareCount).Select(x => x * step).ToList();
            if (type == NumberCountingType.Backward) _countingOrder.Reverse();

            var random = new Random();
            Sequence = _countingOrder.OrderBy(x => random.Next()).ToList();
        }

        /// <summary>
        /// Called by the view when a square is tapped; returns whether it was the next number.
        /// </summary>
        public async Task<bool> SquareClicked(int squareNumber, int number)
        {
            if (!_isCounting || _nextIndex >= _countingOrder.Count) return false;

            var correctNumber = _countingOrder[_nextIndex];
            var isCorrect = number == correctNumber;
            _selectionList.Add(new NumberCountingSelectionModel
            {
                SelectedNumber = number,
                CorrectNumber = correctNumber,
                SelectedLocation = squareNumber,
                CorrectLocation = Sequence.IndexOf(correctNumber) + 1,
                SelectedDateTimeUtc = DateTime.UtcNow,
                IsCorrect = isCorrect
            });

            if (!isCorrect) return false;

            _nextIndex++;
            if (_nextIndex == _countingOrder.Count)
            {
                // The view colours the last square before the screen moves on.
                _ = TestFinished();
            }
            return true;
        }

        protected override async Task TestStarting()
        {
            _nextIndex = 0;
            _selectionList = new List<NumberCountingSelectionModel>();
        }

        protected override async Task TestStarted()
        {
            // The views show the grid while the state is CountingDown, so the counting itself
            // runs in that state, with the countdown text cleared.
            TestState = TestStateEnum.CountingDown;
            CountdownDisplay = string.Empty;
            _startedOn = DateTime.UtcNow;
            _isCounting = true;
        }

        private async Task TestFinished()
        {
            if (!_isCounting) return;
            _isCounting = false;

            var completedOn = DateTime.UtcNow;
            TestState = TestStateEnum.TestComplete;

            var errorCount = _selectionList.Count(x => !x.IsCorrect);
            var millisecondsToComplete = (completedOn - _startedOn.Value).TotalMilliseconds;
            var data = new NumberCountingTestData
            {
                ErrorCount = errorCount,
                MillisecondsToComplete = millisecondsToComplete,
                Sequence = string.Join(",", Sequence),
                UserSequence = string.Join(",", _selectionList.Select(x => x.SelectedNumber)),
                StartedOn = _startedOn,
                CompletedOn = completedOn,
                SelectionList = _selectionList
            };
            var displayData = new NumberCountingTestDisplayData
            {
                ErrorCount = errorCount,
                MillisecondsToComplete = millisecondsToComplete
            };

            if (TrialData == null)
            {
                TrialData = new TrialDataModel
                {
                    TestId = (int)Test,
                    RegulationMeasureId = RegulationMeasureId,
                };
            }

            // The score is the time to complete in seconds, as the results read it.
            TrialData.Score = Math.Round(millisecondsToComplete / 1000.0, 2);
            TrialData.Data = JsonConvert.SerializeObject(data);
            TrialData.DisplayData = JsonConvert.SerializeObject(displayData);

            await CompleteTest();
        }

        protected override void ResetTest()
        {
            _isCounting = false;
            base.ResetTest();
        }
    }
}
