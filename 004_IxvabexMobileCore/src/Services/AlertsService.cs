/*
 * Schedules local reminder notifications for upcoming test demands stored in Realm. Start replaces
 * any running timer and, only when a current account exists and has agreed to the terms, creates
 * one that fires at once and then every 12 hours. Each tick stops the timer if the account is
 * gone; otherwise it rebuilds the reminders. A rebuild cancels notification ids 100–129 and, if
 * demand notifications are enabled in settings, reschedules one reminder per distinct upcoming
 * start date, earliest first.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using Plugin.LocalNotifications;
using Realms;
using Ixvabex.Mobile.Core.Entities;

namespace Ixvabex.Mobile.Core.Services
{
    public class AlertsService
    {
        private Timer AlertsTimer { get; set; }
        private DataService Data { get; }
        private IAppEnvironment AppEnvironment { get; }
        private SettingsService Settings { get; }

        public AlertsService()
        {
            Data = Mvx.IoCProvider.Resolve<DataService>();
            AppEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
            Settings = Mvx.IoCProvider.Resolve<SettingsService>();
        }

        /// <summary>
        /// Runs on a timer thread, so a sign-out between ticks is noticed here and ends the
        /// repeating schedule.
        /// </summary>
        private async void TimerCallback(Object state)
        {
            Account account = Data.GetCurrentAccount();

            if (account == null)
            {
                Stop();
                return;
            }
            
            await QueueTestReminderNotifications();
        }

        public void Start()
        {
            // Stopping first means repeated Start calls never leave an older timer still firing.
            Stop();

            Account account = Data.GetCurrentAccount();

            if (account == null)
                return;

            if (!account.HasAgreedToTerms)
                return;

            // Due time 0 runs the first check immediately; the period is 12 × 60 × 60 × 1000 =
            // 43,200,000 ms, twelve hours.
            AlertsTimer = new Timer(TimerCallback, null, 0, 12 * 60 * 60 * 1000 );
        }

        public void Stop()
        {
            if (AlertsTimer == null)
                return;

            AlertsTimer.Dispose();
            // Clearing the reference makes later Stop calls return early and lets Start create a
            // fresh timer.
            AlertsTimer = null;
        }

        public async Task QueueTestReminderNotifications()
        {
            Realm realm = Data.GetRealmInstance();

            IQueryable<ProfileTestDemand> query = realm.All<ProfileTestDemand>();
            DateTime now = DateTime.UtcNow;

            var notifications = query.Where(x => x.DemandStatusId == 1 && x.DemandStartDate >= now).ToList();
            // Demands sharing a start date collapse to one reminder, and ascending order gives
            // slot i the i-th earliest date, e.g. dates D1, D1, D2 become id 100 for D1 and id 101
            // for D2.
            var distinctNotifications = notifications.Select(x => new DateTimeOffset?(x.DemandStartDate)).Distinct().OrderBy(x => x); ;

            // Every one of the 30 slots is cancelled on each run, even with notifications
            // disabled, so turning the setting off clears reminders scheduled earlier.
            for (int i = 0; i < 30; i++)
            {
                int id = i + 100;
                try
                {
                    CrossLocalNotifications.Current.Cancel(id);
                }
                catch (Exception e)
                {
                    DebugHelper.DebugException(e, false);
                }

                if (Settings?.CurrentSettings?.EnableLocalDemandNotifications == true)
                {
                    // Past the end of the sequence this yields null, so with two dates, slots 2–29
                    // stay cancelled.
                    DateTimeOffset? notification = distinctNotifications.ElementAtOrDefault(i);

                    if (notification != null)
                    {
                        try
                        {
                            string title = AppEnvironment.IsImpairment ? "ReadyCheck" : "Ixvabex";
                            string message = AppEnvironment.IsImpairment ? "Don't forget to take your ReadyCheck test!" : "Don't forget to take your Ixvabex Covid-19 symptom screening!";

                            // The start date is converted to device local time before scheduling.
                            CrossLocalNotifications.Current.Show(title, message, id, notification.Value.LocalDateTime);
                        }
                        catch (Exception e)
                        {
                            DebugHelper.DebugException(e, false);
                        }
                    }
                }
            }
        }
    }
}
