/*
 * Backs the code setup screen by holding its navigation parameters, seeding the shared
 * TestAndCodeBuilderService with a fresh code definition, and exposing the built model to the UI
 * as a JSON string. Prepare has to run first, because it stores Parameter, which IsGroupCode and
 * ProfileId read, and it fills in CurrentTestAndCodeBuilder when one exists. Each time the view is
 * appearing, UpdateData serializes whatever the service builds into Json. Navigation helpers open
 * the event, protocol and profile screens with an animated transition, and each subclass supplies
 * SaveCode.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Newtonsoft.Json;

using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;

using Realms;
using AutoMapper;

using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Ixvabex.Mobile.Core.Utils.MessengerModels;
using Realms.Exceptions;
using System.Net.Http;
using Ixvabex.Mobile.Core.Utils.Result;
using System.Collections;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    public abstract class AbstractCodeBuilderViewModel : BaseViewModel<CodeBuilderViewModelParameters>
    {
        public CodeBuilderViewModelParameters Parameter { get; set; }

        /// <summary>
        /// Reads straight from Parameter, so it throws a NullReferenceException if read before
        /// Prepare has run.
        /// </summary>
        protected bool IsGroupCode { get { return Parameter.IsGroupCode; } }

        protected int? ProfileId { get { return Parameter.ProfileId; } }

        public string Title { get; } = "Code Setup";

        public IMvxAsyncCommand DismissCommand { get; protected set; }

        private string _json;
        public string Json
        {
            get => _json;
            set
            {
                SetProperty(ref _json, value);
                RaisePropertyChanged(() => Json);
            }
        }

        protected readonly ProtocolService ProtocolService;
        /// <summary>
        /// Holds the builder state that this view model seeds, replaces and serializes; it is
        /// resolved in the constructor.
        /// </summary>
        protected TestAndCodeBuilderService TestAndCodeBuilderService { get; set; }

        
        private IList<NonRealmGroupModel> _groups;
        public IList<NonRealmGroupModel> Groups
        {
            get => _groups;
            private set => SetProperty(ref _groups, value);
        }

        // Base constructor
        public AbstractCodeBuilderViewModel() : base()
        {
            TestAndCodeBuilderService = Mvx.IoCProvider.Resolve<TestAndCodeBuilderService>();
            ProtocolService = Mvx.IoCProvider.Resolve<ProtocolService>();

            // Closing goes through the NavigationWrapper resolved by BaseViewModel.
            DismissCommand = new MvxAsyncCommand(() => Navigation.Close(this));
        }

        public async override Task Initialize()
        {
            await base.Initialize();
        }

        public override void Prepare(CodeBuilderViewModelParameters parameter)
        {
            Parameter = parameter;
            // Called before the null check so that the check below tests the builder the service
            // holds for this profile id, which may be null.
            TestAndCodeBuilderService.InitializeCurrentTestBuilder(ProfileId);
            if (TestAndCodeBuilderService.CurrentTestAndCodeBuilder != null)
            {
                TestAndCodeBuilderService.CurrentTestAndCodeBuilder.IsGroupCode = IsGroupCode;
                // Replaces any existing code definition with defaults: results are not shown after
                // the session, the code is baseline, and the end time is seven days after now in
                // UTC, so preparing at 09:00 UTC ends at 09:00 UTC a week later. ProtocolId is
                // null when the builder has no protocol.
                TestAndCodeBuilderService.CurrentTestAndCodeBuilder.Code = new TestAndCodeBuilderModel.CodeBuilderModel()
                {
                    ProfileId = ProfileId,
                    ProtocolId = TestAndCodeBuilderService.CurrentTestAndCodeBuilder.Protocol?.Id,
                    EndsOn = DateTime.UtcNow.AddDays(7),
                    ShowResultsAfterSession = false,
                    IsNonBaseline = false,
                    BaselineSessionTypeId = 8
                };
            }
        }

        /// <summary>
        /// The base call runs the analytics tracking in BaseViewModel before the JSON is rebuilt.
        /// </summary>
        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            await UpdateData();
        }

        public async override void ViewAppeared()
        {
            base.ViewAppeared();

            var realm = App.GetRealmInstance();

            var currentProfile = App.GetCurrentAccountProfile(realm);
        }

        /// <summary>
        /// Any exception from building or serializing is swallowed. Json then keeps its previous
        /// value, which is null on the first appearance.
        /// </summary>
        private async Task UpdateData()
        {
            try
            {
                TestAndCodeBuilderJsonModel model = TestAndCodeBuilderService.BuildTestBuilderJsonModel();
                Json = JsonConvert.SerializeObject(model);
            }
            catch(Exception)
            { }
        }

        #region Navigation
        /// <summary>
        /// Navigate to the event builder, passing it the currently selected profile id
        /// </summary>
        /// <returns></returns>
        public async Task GoToEventBuilder()
        {
            // Passes IsEventBuilderOnly as false and the current ProfileId, which may be null, and
            // the bundle asks for an animated appear transition.
            await Navigation.Navigate<EventBuilderViewModel, EventBuilderParameters>(new EventBuilderParameters() { IsEventBuilderOnly = false, ProfileId = ProfileId }, new MvxBundle(new Dictionary<string, string>
            {
                { "TransitionModeKey", "TransitionModeAppearAnimated" }
            }));
        }

        public async Task GoToProtocolBuilder()
        {
            await Navigation.Navigate<ProtocolBuilderViewModel>(new MvxBundle(new Dictionary<string, string>
            {
                { "TransitionModeKey", "TransitionModeAppearAnimated" }
            }));
        }

        public async Task GoToProfilesList()
        {
            // Sets IsShownForCodeCreation on the profiles list parameters.
            await Navigation.Navigate<AbstractProfilesViewModel, ProfilesListParameters>(new ProfilesListParameters() { IsShownForCodeCreation = true }, new MvxBundle(new Dictionary<string, string>
            {
                { "TransitionModeKey", "TransitionModeAppearAnimated" }
            }));
        }
        #endregion

        public async Task UpdateTestBuilder(TestAndCodeBuilderModel model)
        {
            // Replaces the service's builder outright, and the next UpdateData serializes this
            // model. The method completes without awaiting anything.
            TestAndCodeBuilderService.CurrentTestAndCodeBuilder = model;
        }

        /// <summary>
        /// Each subclass decides how the built code is saved.
        /// </summary>
        public abstract Task SaveCode();
    }

    /// <summary>
    /// Carried into Prepare. A null ProfileId is passed unchanged to the service and into the new
    /// code definition.
    /// </summary>
    public class CodeBuilderViewModelParameters
    {
        public bool IsGroupCode { get; set; }

        public int? ProfileId { get; set; }
    }
}
