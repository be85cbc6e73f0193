/*
 * Lists the current organization's active sessions ("codes") for the view. When the view appears,
 * ShouldRefresh allows it, and the current account has agreed to terms, it fetches every session
 * from the API on a background task. It keeps those whose end time is still ahead, newest id
 * first, and adds the protocol name and items from the local Realm store. The result is published
 * as JSON in SessionsJson. DidLoadSessions records whether that load completed and gates the
 * create entries of the action sheet, while the other methods navigate to the code builder or the
 * session detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels.Abstract;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class SessionsViewModel : AbstractSessionsViewModel
    {
        public string Title { get; } = "Codes";

        private IList<NonRealmGroupModel> _groups;

        /// <summary>
        /// Starts false, so the action sheet offers only Cancel until a load succeeds; a failed API
        /// result sets it back to false, while an exception leaves it unchanged.
        /// </summary>
        private bool DidLoadSessions { get; set; }

        public IList<NonRealmGroupModel> Groups
        {
            get => _groups;
            private set => SetProperty(ref _groups, value);
        }

        public SessionsViewModel()
        {
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        public override async void ViewAppearing()
        {
            base.ViewAppearing();
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            var account = App.GetCurrentAccount();

            // The load runs on a thread-pool task, so ViewAppeared returns without waiting for the
            // network call.
            if (ShouldRefresh() && account != null && account.HasAgreedToTerms)
            {
                Task.Run(async () =>
                {
                    LoadRecentSessions();
                });
            }

            // Set on every appearance, whether or not a load was started above.
            LastRefreshDate = DateTime.UtcNow;
        }

        protected override void ShowActions()
        {
            var build = new ActionSheetConfig()
            .SetTitle("What do you want to do?");

            // Creation entries appear only after sessions loaded; otherwise the sheet holds just a
            // title and Cancel.
            if (DidLoadSessions)
            {
                build = build.Add("Create Group Code", async () => await CreateGroupSession());
                build = build.Add("Create Profile Code", async () => await CreateIndividualSession());
            }

            build = build.SetCancel("Cancel");

            Dialogs.ActionSheet(build);
        }

        /// <summary>
        /// Opens the code builder with IsGroupCode true and ProfileId -1; the bundle passes a
        /// TransitionModeKey entry alongside the parameters.
        /// </summary>
        public async Task CreateGroupSession()
        {
            await Navigation.Navigate<AbstractCodeBuilderViewModel, CodeBuilderViewModelParameters>(new CodeBuilderViewModelParameters
            {
                IsGroupCode = true,
                ProfileId = -1
            }, new MvvmCross.ViewModels.MvxBundle(new Dictionary<string, string>
            {
                ["TransitionModeKey"] = "TransitionModeAppearAnimated"
            }));
        }

        /// <summary>
        /// Same navigation as CreateGroupSession but with IsGroupCode false.
        /// </summary>
        public async Task CreateIndividualSession()
        {
            await Navigation.Navigate<CodeBuilderViewModel, CodeBuilderViewModelParameters>(new CodeBuilderViewModelParameters
            {
                IsGroupCode = false,
                ProfileId = -1
            }, new MvvmCross.ViewModels.MvxBundle(new Dictionary<string, string>
            {
                ["TransitionModeKey"] = "TransitionModeAppearAnimated"
            }));
        }

        public async Task ShowSession(SessionModel session)
        {
            // Detail navigation waits for the first data sync; until then the user gets an alert
            // and nothing opens.
            if (!App.IsFirstSyncComplete)
            {
                await Dialogs.AlertAsync("Currently syncing your data. Please try again after your data is synced.");
                
                return;
            }

            var parameters = new SessionDetailViewModelParameters
            {
                SessionModel = session
            };

            await Navigation.Navigate<SessionDetailViewModel, SessionDetailViewModelParameters>(parameters);
        }

        private async Task LoadRecentSessions()
        {
            // Any exception, from the API call, Realm or serialization, ends the load silently and
            // leaves DidLoadSessions and SessionsJson as they were.
            try
            {
                var apiService = new ApiService(true);
                // With no current organization the null-conditional passes null as the
                // organization id.
                var sessionResult =
                    await apiService.RetrieveAllSessionsAsync(App.CurrentOrgId?.ToString());

                // A failed result keeps the previous SessionsJson, so the view still shows the
                // last successful list.
                if (sessionResult.IsFailure)
                {
                    DidLoadSessions = false;
                    return;
                }

                var workings = new List<BaselineSession>();

                workings.AddRange(sessionResult.Value);

                var realm = App.GetRealmInstance();

                var allGroups = realm.All<Group>().ToArray();
                var protocols = realm.All<OrganizationProtocol>().ToList();

                // Example: sessions with ids 5, 9 and 7, where 9 ended an hour ago, become [7, 5];
                // EndsOn is compared with the current UTC time, then the survivors sort by id
                // descending.
                var sessions = workings
                    .Where(x => x.EndsOn > DateTime.UtcNow)
                    .OrderByDescending(x => x.Id)
                    .ToList()
                    .Select(x =>
                    {
                        var session = x.ToSessionModel();

                        // A session without a matching protocol keeps whatever ToSessionModel gave
                        // it for ProtocolItems and ProtocolName.
                        var protocol = protocols.FirstOrDefault(y => y.OrganizationProtocolId == x.ProtocolId);

                        if (protocol != null)
                        {
                            session.ProtocolItems = protocol.Items.Select(y => y.ToOrganizationProtocolItemModel())
                                .ToList();
                            session.ProtocolName = protocol.Name;
                        }

                        return session;
                    })
                    .ToList();

                // DidLoadSessions becomes true only once the list has been serialized for the
                // view.
                SessionsJson = JsonConvert.SerializeObject(sessions);
                DidLoadSessions = true;
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
