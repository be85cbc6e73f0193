/*
 * Keeps the app's settings fetched from the API, caching them in memory and saving them as JSON in
 * device preferences. Start creates a timer whose callback calls RunAsync, which calls
 * RefreshSettings to fetch settings and store them through CurrentSettings. A blocked flag makes
 * calls return success without fetching while a refresh is already running. After the first
 * successful fetch, RunAsync restarts the timer so the longer default interval applies.
 */
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Logging;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Utils.Result;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.Services
{
    public class SettingsService
    {
        private const string SettingPreferenceName = "ApiAppSettings";

        private SettingInfo _currentSettings = null;

        private System.Threading.Timer SettingTimer { get; set; } = null;
        private bool IsSettingSyncBlocked { get; set; } = false;

        private IMvxLog Log { get; }
        private bool HasEverGotSettings = false;
        private DataService Data
        {
            get;
        }

        public SettingsService()
        {
            Log = Mvx.IoCProvider.Resolve<IMvxLogProvider>().GetLogFor<SettingsService>();
            Data = Mvx.IoCProvider.Resolve<DataService>();
        }

        public SettingInfo CurrentSettings
        {
            set
            {
                // The JSON goes to preferences before the memory cache is set, so the getter can
                // read it back after a restart.
                Preferences.Set(SettingPreferenceName, JsonConvert.SerializeObject(value));
                _currentSettings = value;
            }
            get
            {
                // The memory cache is used first; otherwise the stored JSON is deserialized once
                // and cached. The getter returns null when nothing was ever stored.
                if (_currentSettings != null)
                    return _currentSettings;
                var settingsString = Preferences.Get(SettingPreferenceName, null);
                if (settingsString != null)
                {
                    _currentSettings =  JsonConvert.DeserializeObject<SettingInfo>(settingsString);
                    return _currentSettings;
                }
                return null;
            }

        }

        /// <summary>
        /// The timer callback cannot await, so the Result from RunAsync is discarded here.
        /// </summary>
        private async void TimerCallback(Object state)
        {
            await RunAsync();
        }

        public void Start()
        {
            Stop();
            IsSettingSyncBlocked = false;

            // Defaults are 10 seconds before any settings arrive and 30 seconds after. The
            // AppService value replaces them when it resolves; any exception keeps the default.
            var syncInterval = HasEverGotSettings ? 30 * 1000 : 10 * 1000;
            try
            {
                var appService = Mvx.IoCProvider.Resolve<AppService>();
                syncInterval =  appService.GetSettingsSyncIntervalMilliseconds();
            }
            catch (Exception) { }
            // A due time of 0 runs the first tick immediately; later ticks follow every
            // syncInterval milliseconds.
            SettingTimer = new System.Threading.Timer(TimerCallback, null, 0, syncInterval);
        }

        public void Stop()
        {
            if (SettingTimer == null) return;

            SettingTimer.Dispose();
            SettingTimer = null;
        }

        public async Task<Result> RunAsync()
        {
            if (IsSettingSyncBlocked) return Result.Success();

            var result = await RefreshSettings();
            if (result.IsFailure) return result;

            // Only the first success restarts the timer. Start disposes the old timer and clears
            // the blocked flag.
            if (!HasEverGotSettings)
            {
                HasEverGotSettings = true;
                this.Start();
            }
            return Result.Success();
        }
        private async Task<Result> RefreshSettings()
        {
            if (IsSettingSyncBlocked) return Result.Success();

            // Every exit below sets the flag back to false, so later calls can fetch again.
            IsSettingSyncBlocked = true;

            try
            {
                var Api = new ApiService(false);
                var settingInfoResult = await Api.TryRunThreeTimes(() => Api.RetrieveSettingsInfoAsync());
                if (settingInfoResult.IsFailure)
                {
                    IsSettingSyncBlocked = false;
                    Log.Error("Failed to receive settings info");
                    return settingInfoResult;
                }
                CurrentSettings = settingInfoResult.Value;

            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e);
                IsSettingSyncBlocked = false;
                Log.ErrorException("Failed to receive settings",e);
                // Exceptions become an Unexpected failure instead of reaching the timer callback.
                return Result.Failure(ResultErrorType.Unexpected);
            }
            IsSettingSyncBlocked = false;
            return Result.Success();
        }
    }
}
