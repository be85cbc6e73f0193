/*
 * Drives the screening section of the profile screen. Each time the view appears, it reads the
 * profile's latest and upcoming test demands and sets the status flags from the latest one. It
 * then picks one of three display modes: a live countdown to the latest demand's end, the date and
 * hours of the next open demand, or a hidden section. The countdown is kept by a
 * System.Timers.Timer whose tick rewrites TestCountdownText, and the other two modes stop it. The
 * remaining properties are fixed header and body texts for each test state.
 */
using MvvmCross.Commands;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.Utils;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class AccountProfileViewModel : AbstractProfileViewModel
    {
        #region Fields

        private string _nextTestLabelText = string.Empty;
        private string _testCountdownText = string.Empty;

        private bool _isNextTestSectionHidden;
        private bool _isInTestWindow;
        /// <summary>
        /// Created anew by each StartTimer call, and null until the first countdown starts.
        /// </summary>
        private System.Timers.Timer ScheduledTestTimer;

        #endregion End Fields

        #region Properties

        /// <summary>
        /// These flags are set from the latest demand in ViewAppearing; when there is no latest
        /// demand, they keep their previous values.
        /// </summary>
        public bool HasFailedFirstTest { get; set; }
        public bool HasFailedTest { get; set; }
        public bool HasMissedTest { get; set; }
        public bool HasScheduledTest { get; set; }
        public bool HasUpcomingScheduledTest { get; set; }
        public bool HasPassedTest { get; set; }
        public ProfileTestDemand NextDemand { get; set; }
        /// <summary>
        /// End of the demand being counted down, read by every timer tick.
        /// </summary>
        public DateTimeOffset? CurrentTestDemandEndDate { get; set; }

        public string NextTestLabelText
        {
            get => _nextTestLabelText;
            set
            {
                _nextTestLabelText = value;
                RaisePropertyChanged(() => NextTestLabelText);
            }
        }

        public bool IsNextTestSectionHidden
        {
            get => _isNextTestSectionHidden;
            set
            {
                _isNextTestSectionHidden = value;
                RaisePropertyChanged(() => IsNextTestSectionHidden);
            }
        }

        public bool IsInTestWindow
        {
            get => _isInTestWindow;
            set
            {
                _isInTestWindow = value;
                RaisePropertyChanged(() => IsInTestWindow);
            }
        }

        public string TestCountdownText
        {
            get => _testCountdownText;
            set
            {
                _testCountdownText = value;
                RaisePropertyChanged(() => TestCountdownText);
            }
        }


        #endregion End Properties

        #region Methods
        private void StartTimer()
        {
            this.ScheduledTestTimer = new System.Timers.Timer();
            this.ScheduledTestTimer.Elapsed += timer1_Tick;
            // A 300 ms period refreshes the seconds shown about three times per second.
            this.ScheduledTestTimer.Interval = 300;
            this.ScheduledTestTimer.Start();
        }
        private void StopTimer()
        {
            // Guards the display modes that call this before any countdown has started.
            if (this.ScheduledTestTimer != null)
                this.ScheduledTestTimer.Stop();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Only updates while an end date is set and is still ahead of the current time.
            if (this.CurrentTestDemandEndDate != null 
                && this.CurrentTestDemandEndDate > DateTime.Now)
            {
                if (DateTimeOffset.UtcNow > this.CurrentTestDemandEndDate)
                    this.ScheduledTestTimer.Stop();

                // Shows the remaining time as hh:mm:ss. For example, 1 h 5 min 3 s left shows
                // 01:05:03; whole days are not shown, so 1 day 2 h left shows 02:00:00.
                var timespan = this.CurrentTestDemandEndDate - DateTimeOffset.UtcNow;
                TestCountdownText = timespan.Value.ToString(@"hh\:mm\:ss");
            }
        }

        public override Task Initialize()
        {
            // Starts the base initialization and completes at once.
            base.Initialize();

            return Task.CompletedTask;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Both lookups are filtered to this profile and to profile-test demands.
            var lastTest = App.GetLatestDemand(Profile.Id, DemandType.ProfileTest);

            var upcomingTests = App.GetUpcomingDemands(Profile.Id, DemandType.ProfileTest);

            // Takes the earliest upcoming demand with status 1 that is not the latest demand
            // itself, or null when none qualifies. With no latest demand, the Id check passes for
            // every item.
            this.NextDemand = upcomingTests.OrderBy(x => x.DemandStartDate).FirstOrDefault(x => x.Id != lastTest?.Id && x.DemandStatusId == 1);

            if (lastTest != null)
            {
                // Status 3 and status 4 map to separate flags; the other three flags come from
                // extension methods on the demand.
                this.HasFailedFirstTest = lastTest.DemandStatusId == 3;
                this.HasFailedTest = lastTest.DemandStatusId == 4;
                this.HasMissedTest = lastTest.IsMissed();
                this.HasScheduledTest = lastTest.IsScheduled();
                this.HasPassedTest = lastTest.IsPassedOrDismissed();
                // Here this only reflects NextDemand; the last branch below also clears it when no
                // section is shown.
                this.HasUpcomingScheduledTest = this.NextDemand != null;
            }

            // This branch runs only when lastTest is non-null, so lastTest is safe to read
            // on this branch. The countdown then runs to the latest demand's end date.
            if (lastTest != null && (this.HasScheduledTest || this.HasFailedFirstTest))
            {
                NextTestLabelText = "TIME REMAINING";
                // Placeholder until the first tick, about 300 ms later, replaces it.
                TestCountdownText = "00:00:00";
                IsNextTestSectionHidden = false;
                IsInTestWindow = true;
                this.CurrentTestDemandEndDate = lastTest.DemandEndDate;
                StartTimer();
            }
            else if (this.NextDemand != null)
            {
                NextTestLabelText = "NEXT SCREENING";
                // Produces two lines: the weekday, full month name and two-digit day, then the
                // local start and end hours, e.g. 9:00 AM - 5:00 PM. DemandEndDate is read through
                // .Value, so the next demand is expected to have an end date here.
                TestCountdownText = this.NextDemand.DemandStartDate.LocalDateTime.ToString("dddd, MMMM dd") + "\n"
                    + this.NextDemand.DemandStartDate.LocalDateTime.ToString("h:mm tt") + " - "
                    + this.NextDemand.DemandEndDate.Value.LocalDateTime.ToString("h:mm tt");
                IsNextTestSectionHidden = false;
                IsInTestWindow = false;
                StopTimer();
            }
            else
            {
                // With no latest countdown and no next demand, the texts are cleared, the section
                // is hidden and any running countdown is stopped.
                NextTestLabelText = null;
                TestCountdownText = null;
                IsInTestWindow = false;
                IsNextTestSectionHidden = true;
                HasUpcomingScheduledTest = false;
                StopTimer();
            }
        }

        protected override void UpdateJson(object sender = null, EventArgs eventArgs = null)
        {
        }

        protected override void ShowActions()
        {
        }

        protected override async Task ShowProfileTest(ProfileTest profileTest)
        {
        }

        public string FirstTestFailedHeader
        {
            get
            {
                return $"";
            }
        }

        public string FirstTestFailedBody
        {
            get
            {
                return $"";
            }
        }

        /// <summary>
        /// Fixed texts for the status card, one header and body per test state.
        /// </summary>
        public string TestCompletedHeader
        {
            get
            {
                return $"Complete";
            }
        }

        public string TestCompletedBody
        {
            get
            {
                return $"You completed your COVID-19 symptom screening today.";
            }
        }

        public string TestFailedHeader
        {
            get
            {
                return $"Flagged";
            }
        }


        public string TestFailedBody
        {
            get
            {
                return $"Your COVID-19 symptom screening indicated a possible concern and a system admin has been notified.";
            }
        }


        public string TestMissedHeader
        {
            get
            {
                return $"Incomplete";
            }
        }

        public string TestMissedBody
        {
            get
            {
                return $"You missed your scheduled COVID-19 symptom screening. Tap take test below to complete your screening.";
            }
        }

        public string TestNowHeader
        {
            get
            {
                return $"Take Screening";
            }
        }


        public string TestNowBody
        {
            get
            {
                return $"Tap Take Test below to begin your COVID-19 symptom screening.";
            }
        }

        public string UpcomingTestHeader
        {
            get
            {
                return $"Scheduled";
            }
        }

        public string UpcomingTestBody
        {
            get
            {
                return $"You have a scheduled COVID-19 symptom screening at date and time below.";
            }
        }

        #endregion End Methods
    }
}
