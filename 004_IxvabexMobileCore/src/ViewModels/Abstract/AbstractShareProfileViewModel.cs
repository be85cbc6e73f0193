/*
 * Base view model for a screen that shares a profile access link. Prepare stores the profile id.
 * The constructor wires three commands: one for actions, one that shares the link URL through the
 * platform share sheet, and one that closes the screen. Initialize reads the current account.
 * While the view is visible, each SyncMessage calls the subclass's UpdateInfo, and the
 * subscription is disposed on disappear and on destroy. The file also defines the navigation
 * parameter and a small profile model.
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
    public abstract class AbstractShareProfileViewModel : BaseViewModel<ShareProfileViewModelParameters>
    {
        private string _json;
        private string _title;

        public MvxSubscriptionToken _syncSubscriptionToken;
        public IMvxAsyncCommand ShowActionsCommand { get; }
        protected abstract Task UpdateInfo(object sender = null, NotifyCollectionChangedEventArgs e = null);

        public int SelectedAccountId {get;set;}
        public int ProfileId {get;set;}
        /// <summary>
        /// Prepare does not fill this value. It stays null, and sharing does nothing, until
        /// something else assigns it.
        /// </summary>
        public string ProfileAccessLinkUrl {get;set;}

        public IMvxAsyncCommand DismissCommand { get; }

        /// <summary>
        /// The setter is protected, so a subclass can replace the default share behaviour.
        /// </summary>
        public IMvxAsyncCommand ShareProfileLinkCommand { get; protected set; }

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

        public abstract Task ShowActions();

        public AbstractShareProfileViewModel()
        {
            ShowActionsCommand = new MvxAsyncCommand(ShowActions);
            // Wraps ShareProfileLink, which returns at once while ProfileAccessLinkUrl is null.
            ShareProfileLinkCommand = new MvxAsyncCommand(async () =>
            {
                await ShareProfileLink();
            });
            // Closes this view model through MvvmCross navigation.
            DismissCommand = new MvxAsyncCommand(() => Navigation.Close(this));
        }

        public override void Prepare(ShareProfileViewModelParameters parameter)
        {
            // Only the profile id arrives through navigation; Prepare runs before Initialize.
            ProfileId = parameter.ProfileId;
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
            // The handler runs on a thread-pool thread, and UpdateInfo's task is not awaited.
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
                // Stops sync refreshes while hidden; any exception from disposal is swallowed.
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

        /// <summary>
        /// Opens the Xamarin.Essentials share sheet with the access link. Only null is skipped, so
        /// an empty string still opens the sheet.
        /// </summary>
        public async Task ShareProfileLink()
        {
            if (ProfileAccessLinkUrl != null)
            {
                var request = new ShareTextRequest
                {
                    Uri = ProfileAccessLinkUrl,
                    Title = "Share Ixvabex Profile"
                };

                await Share.RequestAsync(request);
            }
        }
    }

    /// <summary>
    /// Navigation parameter; it carries no link URL.
    /// </summary>
    public class ShareProfileViewModelParameters
    {
        public int ProfileId { get; set; }
    }

    public class ShareProfileModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset? BirthDate { get; set; }
    }
}
