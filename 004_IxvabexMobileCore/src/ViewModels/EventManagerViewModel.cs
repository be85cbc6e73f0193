/*
 * Shows and edits one existing profile event passed in through Prepare. Each ViewAppearing
 * serializes ProfileEvent into Json for the view. UpdateEvent writes the edited fields onto the
 * stored Realm record, saves it, then replaces ProfileEvent with a detached copy and refreshes
 * Json. DeleteEvent, offered from the actions sheet, sets DeletedOn and goes through UpdateEvent.
 * EndEvent instead ends the profile's current open event, found by ProfileId.
 */
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Core.ViewModels.Base;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Realms;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class EventManagerViewModel : BaseViewModel<EventManagerParameters>
    {
        #region MVX Properties

        public IMvxAsyncCommand DismissCommand { get; protected set; }


        public EventManagerParameters Parameter { get; set; }

        public ProfileEvent ProfileEvent { get; set; }

        #endregion

        #region Properties

        public IMvxCommand ShowActionsCommand { get; }

        /// <summary>
        /// Reads Parameter, so it is valid only after Prepare.
        /// </summary>
        protected int ProfileId { get => Parameter.ProfileId; }


        private string _json;
        public string Json
        {
            get => _json;
            set
            {
                SetProperty(ref _json, value);
                RaisePropertyChanged(nameof(Json));
            }
        }


        protected DataService Data { get; }

        private IList<NonRealmGroupModel> _groups;
        public IList<NonRealmGroupModel> Groups
        {
            get => _groups;
            private set => SetProperty(ref _groups, value);
        }

        public string Title { get; } = "Event";

        #endregion

        public EventManagerViewModel()
        {
            Data = Mvx.IoCProvider.Resolve<DataService>();

            DismissCommand = new MvxAsyncCommand(() => Navigation.Close(this));

            ShowActionsCommand = new MvxAsyncCommand(ShowActions);
        }

        public async override Task Initialize()
        {
            await base.Initialize();
        }

        public async override void ViewAppearing()
        {
            base.ViewAppearing();
            await UpdateData();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
        }

        public override void Prepare(EventManagerParameters parameter)
        {
            Parameter = parameter;
            ProfileEvent = parameter.ProfileEvent;
        }


        /// <summary>
        /// The sheet offers a single action, Delete Event, plus cancel.
        /// </summary>
        public async Task ShowActions()
        {
            var config = new ActionSheetConfig()
                                         .SetTitle("Event Actions");

            config = config.Add("Delete Event", async () => await DeleteEvent());

            config = config.SetCancel();

            Dialogs.ActionSheet(config);
        }

        /// <summary>
        /// Acts on the profile's current event looked up by ProfileId, not on ProfileEvent, which
        /// only has to be non-null. After a confirmed Yes the view closes whether or not a current
        /// event was found.
        /// </summary>
        public async Task EndEvent()
        {

            if (ProfileEvent != null)
            {
                bool result = await Dialogs.ConfirmAsync("Do you want to end this profile’s open event?", "End Event?", "Yes", "No");

                if (result)
                {
                    // The Realm instance and the sync blocker are both disposed when this block
                    // ends. EndedOn is stamped with the current UTC time and NeedsSync is set
                    // inside one write transaction.
                    using (var realm = App.GetRealmInstance())
                    using (App.CreateSyncBlocker())
                    {
                        var autoEvent = App.GetCurrentEvent(ProfileId, realm);

                        if (autoEvent != null)
                        {
                            realm.Write(() =>
                            {
                                autoEvent.EndedOn = DateTimeOffset.UtcNow;
                                autoEvent.NeedsSync = true;
                            });
                        }
                    } 

                    Navigation.Close(this);
                }
            }
        }

        public async Task DeleteEvent()
        {
            bool result = await Dialogs.ConfirmAsync(new ConfirmConfig()
            {
                Title = "Are you sure?",
                Message = "Are you sure you want to permanently delete this event?",
                CancelText = "No",
                OkText = "Yes"
            });

            if (result)
            {
                // Deletion only sets DeletedOn and stores it through UpdateEvent; the record stays
                // in Realm.
                ProfileEvent.DeletedOn = DateTimeOffset.UtcNow;
                await UpdateEvent(ProfileEvent);

                await Navigation.Close(this);
            }
        }

        /// <summary>
        /// Looks up the stored record by the Id of the held ProfileEvent, not of eventFromFrontend,
        /// then copies Name, EventTypeId, both dates, Note and DeletedOn onto it in one write.
        /// </summary>
        public async Task UpdateEvent(ProfileEvent eventFromFrontend)
        {
            using (var realm = App.GetRealmInstance())
            using (App.CreateSyncBlocker())
            {

                var thisEvent = realm.All<ProfileEvent>().FirstOrDefault(x => x.Id == ProfileEvent.Id);


                if (thisEvent != null)
                {
                    // UI gives us a day, even though we want a full timestamp. So break out the values.
                    var startedOn = new DateTime(eventFromFrontend.StartedOn.Year, eventFromFrontend.StartedOn.Month, eventFromFrontend.StartedOn.Day);
                    // Both dates keep only year, month and day, so for example a start time of
                    // 15:42 becomes midnight at the start of that day.
                    DateTime? endedOn = null;
                    if (eventFromFrontend?.EndedOn != null)
                    {
                        endedOn = new DateTime(eventFromFrontend.EndedOn.Value.Year, eventFromFrontend.EndedOn.Value.Month, eventFromFrontend.EndedOn.Value.Day);
                    }

                    realm.Write(() =>
                    {
                        thisEvent.Name = eventFromFrontend.Name;
                        thisEvent.EventTypeId = eventFromFrontend.EventTypeId;
                        thisEvent.StartedOn = startedOn;
                        thisEvent.EndedOn = endedOn;
                        thisEvent.Note = eventFromFrontend.Note;
                        thisEvent.DeletedOn = eventFromFrontend.DeletedOn;
                        thisEvent.NeedsSync = true;
                    });
                }

                

                // When no stored record matches, no fields are copied, ProfileEvent becomes null
                // and Json is refreshed from null.
                await App.SaveEvent(thisEvent);

                // Keeps a detached copy, since the Realm instance is disposed when this block ends.
                ProfileEvent = thisEvent == null ? null : JsonConvert.DeserializeObject<ProfileEvent>(JsonConvert.SerializeObject(thisEvent));
                await UpdateData();
            }
        }

        /// <summary>
        /// Serialization errors are swallowed, which leaves Json unchanged.
        /// </summary>
        private async Task UpdateData()
        {
            try
            {
                Json = JsonConvert.SerializeObject(ProfileEvent);
            }
            catch (Exception ex)
            {
                //couldn't convert
            }
        }
    }

    public class EventManagerParameters
    {
        public int ProfileId { get; set; }

        public ProfileEvent ProfileEvent { get; set; }
    }
}
