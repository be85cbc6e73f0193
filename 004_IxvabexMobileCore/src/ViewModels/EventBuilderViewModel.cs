/*
 * Builds or edits a profile event as JSON for the view and takes the edited event back. Prepare
 * stores the parameters. Each ViewAppearing fills Json from the active test-and-code builder's
 * event, else from the profile's current event cloned out of Realm, else from a new event started
 * now. UpdateEvent keeps the returned model and either hands it to the active builder or, in
 * builder-only mode, saves it at once. SaveEvent saves the last model given to UpdateEvent.
 */
using Acr.UserDialogs;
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
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class EventBuilderViewModel : BaseViewModel<EventBuilderParameters>
    {
        #region MVX Properties

        public IMvxAsyncCommand DismissCommand { get; protected set; }


        public EventBuilderParameters Parameter { get; set; }

        /// <summary>
        /// IsEventBuilderOnly and ProfileId both read from Parameter, so they are valid only after
        /// Prepare has run.
        /// </summary>
        public bool IsEventBuilderOnly { get => Parameter.IsEventBuilderOnly; }

        protected int? ProfileId { get => Parameter.ProfileId; }

        #endregion

        #region Properties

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


        private ProfileEvent CurrentEvent { get; set; }

        private TestAndCodeBuilderService TestAndCodeBuilderService { get; set; }

        protected DataService Data { get; }

        private IList<NonRealmGroupModel> _groups;
        public IList<NonRealmGroupModel> Groups
        {
            get => _groups;
            private set => SetProperty(ref _groups, value);
        }

        public string Title { get; } = "Create Event";

        #endregion

        public EventBuilderViewModel()
        {
            TestAndCodeBuilderService = Mvx.IoCProvider.Resolve<TestAndCodeBuilderService>();
            Data = Mvx.IoCProvider.Resolve<DataService>();

            DismissCommand = new MvxAsyncCommand(() => Navigation.Close(this));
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

        public async override void Prepare(EventBuilderParameters parameter)
        {
            Parameter = parameter;
        }


        /// <summary>
        /// Saves the event to the Realm.  
        /// </summary>
        public async Task<Utils.Result.Result> SaveEvent()
        {
            return await App.SaveEvent(CurrentEvent);
            
        }


        private async Task UpdateData()
        {
            try
            {
                var Event = TestAndCodeBuilderService.CurrentTestAndCodeBuilder?.CurrentEvent;
                if (Event != null)
                {
                    // An event being assembled by the test-and-code builder takes priority over
                    // anything stored for the profile.
                    Json = JsonConvert.SerializeObject(Event);
                }
                else 
                {
                    // ProfileId is needed when the builder has no event. A null ProfileId makes
                    // .Value throw, and the catch below then leaves Json as it was.
                    var newEvent = App.GetCurrentEvent(ProfileId.Value)?.CloneToNonRealmObject() ?? new ProfileEvent()
                    {
                        ProfileId = ProfileId.Value,
                        StartedOn = DateTimeOffset.UtcNow
                    };

                    Json = JsonConvert.SerializeObject(newEvent);
                }
            }
            catch (Exception ex)
            {
                //couldn't convert
            }
        }

        public async Task UpdateEvent(ProfileEvent model)
        {
            CurrentEvent = model;

            // Outside builder-only mode with no active builder, the model is only kept in
            // CurrentEvent until SaveEvent is called.
            if (!IsEventBuilderOnly && TestAndCodeBuilderService.CurrentTestAndCodeBuilder != null) 
            {
                TestAndCodeBuilderService.CurrentTestAndCodeBuilder.CurrentEvent = model;

            }
            else if(IsEventBuilderOnly)
            {
                await App.SaveEvent(model);
            }
        }
    }

    public class EventBuilderParameters
    {
        public int? ProfileId { get; set; }
        public bool IsEventBuilderOnly { get; set; } = false;
    }
}
