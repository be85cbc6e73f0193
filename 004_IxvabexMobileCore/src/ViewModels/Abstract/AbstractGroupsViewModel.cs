/*
 * Base for group list screens. It exposes a JSON string for the UI and, while the view is visible,
 * answers SyncMessage broadcasts by calling the subclass's RefreshData on a thread-pool thread.
 * The subscription is made on ViewAppeared and disposed on ViewDisappeared and again on
 * ViewDestroy, so syncs that arrive while the view is hidden do not reach RefreshData.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using AutoMapper;

using MvvmCross.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;

using Realms;

using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.Core.Utils.MessengerModels;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public abstract class AbstractGroupsViewModel : BaseViewModel
    {
        #region VM Properties
        /// <summary>
        /// This gets the Json properties which is used to populate the UI
        /// </summary>
        private string _json;
        public string Json
        {
            get { return _json; }
            set { SetProperty(ref _json, value); }
        }

        /// <summary>
        /// We want to know if first sync is complete
        /// </summary>
        private bool _isFirstSyncComplete;
        public bool IsFirstSyncComplete
        {
            get { return _isFirstSyncComplete; }
            set { SetProperty(ref _isFirstSyncComplete, value); RaisePropertyChanged(() => IsFirstSyncComplete); }
        }
        #endregion

        /// <summary>
        /// Tracks Sync message from Xamarin Forms
        /// </summary>
        public MvxSubscriptionToken _syncSubscriptionToken;

        // Base constructor
        public AbstractGroupsViewModel() : base() { }

        /// <summary>
        /// Each appearance stores a new token in the field, and disposing that token in
        /// ViewDisappeared is what ends the subscription.
        /// </summary>
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Receive sync update from service
            _syncSubscriptionToken = MessengerHub.SubscribeOnThreadPoolThread<SyncMessage>((message) => RefreshData(message));
        }

        /// <summary>
        /// Runs on a thread-pool thread with the sync message. The null default lets subclasses
        /// call it directly with no message.
        /// </summary>
        protected abstract void RefreshData(SyncMessage message = null);

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();

            try
            {
                // Disposal errors are swallowed, so hiding the view never throws after the base
                // call has already run.
                _syncSubscriptionToken?.Dispose();
            }
            catch (Exception) { }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            try
            {
                _syncSubscriptionToken?.Dispose();
            }
            catch (Exception) { }

            // The base teardown runs only after the token has been released.
            base.ViewDestroy(viewFinishing);
        }
    }
}
