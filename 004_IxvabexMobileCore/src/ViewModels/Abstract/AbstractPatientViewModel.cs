/*
 * Base view model for a single patient screen. Prepare copies the patient id from the navigation
 * parameters into ProfileId. Initialize reads the current account to set IsSafetyCoach and
 * SelectedAccountId. While the view is visible, each SyncMessage calls the subclass's UpdateInfo.
 * The file also defines the navigation parameter type and two small data models for a patient and
 * a profile-list row.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.Core.Services;
using Plugin.FirebasePushNotification;
using Ixvabex.Mobile.Core.Extensions;
using System.Net.Http;
using Realms;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using System.Collections.Specialized;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public abstract class AbstractPatientViewModel : BaseViewModel<PatientViewModelParameters>
    {
        private string _json;
        private string _title;

        public MvxSubscriptionToken _syncSubscriptionToken;
        public IMvxAsyncCommand ShowActionsCommand { get; }
        /// <summary>
        /// Called from the sync handler on a thread-pool thread, so implementations run off the UI
        /// thread.
        /// </summary>
        protected abstract void UpdateInfo(object sender = null, NotifyCollectionChangedEventArgs e = null);

        public int SelectedAccountId {get;set;}
        public int ProfileId {get;set;}

        public string Json
        {
            get { return _json; }
            set { SetProperty(ref _json, value); }
        }

        public string Title
        {
            get { return _title; }
            protected set
            {
                SetProperty(ref _title, value);
            }
        }

        public bool IsSafetyCoach { get; set; }

        public abstract Task GoToShareScreen();

        public abstract Task ShowActions();

        public AbstractPatientViewModel()
        {
            ShowActionsCommand = new MvxAsyncCommand(ShowActions);
        }

        /// <summary>
        /// Needs a non-null parameter. MvvmCross calls Prepare before Initialize, so ProfileId is
        /// set by the time Initialize runs.
        /// </summary>
        public override void Prepare(PatientViewModelParameters parameter)
        {
            ProfileId = parameter.PatientId;
        }

        /// <summary>
        /// With no current account, IsSafetyCoach stays false and SelectedAccountId stays 0.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            var realm = App.GetRealmInstance();
            var account = App.GetCurrentAccount(realm);

            if (account != null)
            {
                IsSafetyCoach = account.IsSafetyCoach;
                SelectedAccountId = account.Id;
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // A new token is stored each time the view appears, so that ViewDisappeared and
            // ViewDestroy can dispose it.
            _syncSubscriptionToken = MessengerHub.SubscribeOnThreadPoolThread<SyncMessage>(message =>
            {
                UpdateInfo();
            });
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            try
            {
                // Ends sync refreshes while hidden; any exception from disposal is swallowed.
                _syncSubscriptionToken?.Dispose();
            }
            catch (Exception)
            {
            }
        }

        // Method for cleanup - keeping handler reference until cleanup
        public override void ViewDestroy(bool viewFinishing = true)
        {
            try
            {
                // Disposed again so a view destroyed without disappearing still unsubscribes; any
                // exceptions are ignored.
                _syncSubscriptionToken?.Dispose();
            }
            catch (Exception)
            {
            }

            base.ViewDestroy(viewFinishing);
        }
    }

    /// <summary>
    /// Navigation parameter for patient screens; Prepare copies PatientId into ProfileId.
    /// </summary>
    public class PatientViewModelParameters
    {
        public int PatientId { get; set; }
    }

    public class PatientModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset? BirthDate { get; set; }
    }

    /// <summary>
    /// Minimal list row with a string Id, a name, a nullable last test date and an open-event flag.
    /// </summary>
    public class ProfileListMinimalModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime? LastTestDate { get; set; }
        public bool HasOpenEvent { get; set; }
    }
}
