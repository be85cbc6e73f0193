/*
 * Base view model for a session's detail screen, which receives a SessionModel through Prepare. On
 * appearance it closes itself when the session belongs to an organization other than the current
 * one. Otherwise it subscribes to profile update messages and hands their profile ids to the
 * subclass's UpdateProfiles. Subclasses load the original session details and fill the JSON
 * properties, and ShouldRefresh with LastRefreshDate decides when a reload is due.
 * UpdateProfileTestResultsIsExcluded sends exclusion changes through App and then refreshes the
 * affected profile.
 */
using Acr.UserDialogs;
using AutoMapper;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Realms;
using Xamarin.Essentials;
using Profile = Ixvabex.Mobile.Core.Entities.Profile;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public abstract class AbstractSessionDetailViewModel : BaseViewModel<SessionDetailViewModelParameters>
    {
        public SessionDetailViewModelParameters Parameter { get; set; }
        /// <summary>
        /// Reads Parameter, so it needs Prepare to have run first.
        /// </summary>
        protected SessionModel Session => Parameter.SessionModel;
        private string _json;
        public string Json
        {
            get => _json;
            set
            {
                SetProperty(ref _json, value);
            }
        }
        private string _sessionJson;
        public string SessionJson
        {
            get => _sessionJson;
            set
            {
               SetProperty(ref _sessionJson, value);
            }
        }
        private string _originalProfilesJson;
        public string OriginalProfilesJson
        {
            get => _originalProfilesJson;
            set
            {
               SetProperty(ref _originalProfilesJson, value);
            }
        }

        private string _originalProfileAveragesJson;
        public string OriginalProfileAveragesJson
        {
            get => _originalProfileAveragesJson;
            set
            {
               SetProperty(ref _originalProfileAveragesJson, value);
            }
        }

        private string _updateProfilesJson;
        public string UpdateProfilesJson
        {
            get => _updateProfilesJson;
            set
            {
                SetProperty(ref _updateProfilesJson, value);
            }
        }
        public DateTime LastRefreshDate { get; set; }
        public AbstractSessionDetailViewModel()
        {
            
        }
        /// <summary>
        /// Taken on each appearance and disposed on disappear or destroy; the null-conditional
        /// there covers a view that closed before it subscribed.
        /// </summary>
        public MvxSubscriptionToken _syncUpdateProfilesSubscriptionToken;
        public override void ViewAppeared()
        {
            // A null session skips the check. On a mismatch the close is started, and
            // base.ViewAppeared and the subscription are skipped, so no token is taken.
            if(Session != null && Session.OrganizationId != App.CurrentOrgId)
            {
                Navigation.Close(this);
                return;
            }
            base.ViewAppeared();
            // Handlers run on a thread-pool thread, so UpdateProfiles is called off the UI thread.
            _syncUpdateProfilesSubscriptionToken = MessengerHub.SubscribeOnThreadPoolThread<SyncUpdateProfilesMessage>((message) => UpdateProfiles(message.ProfileIds));
        }
        /// <summary>
        /// With a zero threshold, ShouldRefresh is true as soon as the clock passes
        /// LastRefreshDate, and an unset LastRefreshDate (DateTime.MinValue) also gives true.
        /// </summary>
        static readonly TimeSpan LastRefreshThreshold = new TimeSpan(0, 0, 0);//seconds
        public bool ShouldRefresh()
        {
            if(DateTime.UtcNow > LastRefreshDate.Add(LastRefreshThreshold)) return true;
            return false;
        }
        protected abstract Task LoadOriginalSessionDetails();
        protected abstract Task UpdateOriginalProfiles(List<ProfileTest> latestTestPerProfile, List<Profile> allProfiles);
        protected abstract Task UpdateOriginalProfileAverages(List<ProfileTest> latestTestPerProfile, List<Profile> allProfiles, List<ProfileTest> sessionTests, List<BaselineSession> activeSessions);
        protected abstract Task UpdateProfiles(List<int> profileIds);

        public override void Prepare(SessionDetailViewModelParameters parameter)
        {
            Parameter = parameter;
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            try
            {
                _syncUpdateProfilesSubscriptionToken?.Dispose();
            }
            catch (Exception ex)
            {
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            try
            {
                _syncUpdateProfilesSubscriptionToken?.Dispose();
            }
            catch (Exception ex)
            {
            }
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Sends one update per result id, one after another. Any failed response makes the
        /// outcome a failure; an empty id list counts as success.
        /// </summary>
        public async Task<bool> UpdateProfileTestResultsIsExcluded(List<int> profileTestResultIds, bool shouldExclude, int profileId, int profileTestId)
        {
            ShowLoading("Updating...");
            bool successfulResponse = true;
            foreach (var profileTestResultId in profileTestResultIds)
            {
                ProfileTestResult profileTestResult = new ProfileTestResult
                {
                    Id = profileTestResultId,
                    IsExcluded = shouldExclude
                };
                // The &= keeps the result false once any call fails, while the remaining ids are
                // still sent; for ids 5 and 7 with only the second failing, the result goes true,
                // then false.
                successfulResponse &= await App.UpdateProfileTestResultIsExcluded(profileId, profileTestId, profileTestResult);
            }

            var message = "";
            if (shouldExclude)
            {
                message = "Test result successfully excluded";
            }
            else
            {
                message = "Test result successfully included";
            }

            // Loading is hidden before any alert; on failure no message is shown and the method
            // only returns false.
            HideLoading();
            if (successfulResponse)
            {
                // The refresh of this profile runs in the background and is not awaited, so the
                // alert can appear while it is still running.
                Task.Run(async () =>
                {
                    await UpdateProfiles(new List<int> { profileId });
                });
                await Dialogs.AlertAsync(message);
            }
            return successfulResponse;
        }
    }

    public class SessionDetailViewModelParameters
    {
        public SessionModel SessionModel { get; set; }
    }
}
