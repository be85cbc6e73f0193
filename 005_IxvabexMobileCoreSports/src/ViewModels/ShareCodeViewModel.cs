/*
 * Shows one session ("code") for sharing. After the first sync, UpdateInfo fetches all sessions
 * from the API and picks the one whose id equals BaselineSessionId. It adds the protocol name and
 * items from Realm, then serializes the session together with CodeUrl into Json for the view.
 * ViewCreated and ViewAppearing both call UpdateInfo once the sync is complete; before that,
 * ViewAppearing blanks Json.
 */
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class ShareCodeViewModel : AbstractShareCodeViewModel
    {
        public override async void ViewAppearing()
        {
            base.ViewAppearing();

            if (App.IsFirstSyncComplete)
            {
                await UpdateInfo();
            }
            else
            {
                Json = "";

                RaisePropertyChanged(Json);
            }
        }

        public override void ViewCreated()
        {
            base.ViewCreated();

            if (App.IsFirstSyncComplete)
            {
                UpdateInfo();
            }
        }

        protected override async Task UpdateInfo(object sender = null, NotifyCollectionChangedEventArgs e = null)
        {
            // The screen belongs to SelectedAccountId; no signed-in account or a different current
            // account closes it.
            if (App.GetCurrentAccount() == null || SelectedAccountId != App.GetCurrentAccount().Id)
            {
                Navigation.Close(this);
            }

            SessionModel thisSession = null;

            var apiService = new ApiService(true);

            try
            {
                // CurrentOrgId.Value throws InvalidOperationException when no organization is set;
                // that is caught below and leaves thisSession null.
                var sessionResult =
                    await apiService.RetrieveAllSessionsAsync(App.CurrentOrgId.Value.ToString());

                var workings = new List<BaselineSession>();

                workings.AddRange(sessionResult.Value);

                var realm = App.GetRealmInstance();

                var protocols = realm.All<OrganizationProtocol>().ToList();

                // FirstOrDefault gives null when no session has BaselineSessionId; unlike the list
                // screen, expired sessions are not filtered out here.
                thisSession = workings
                    .Where(x => x.Id == BaselineSessionId)
                    .OrderByDescending(x => x.Id)
                    .Select(x =>
                    {
                        var session = x.ToSessionModel();

                        var protocol = protocols.FirstOrDefault(y => y.OrganizationProtocolId == x.ProtocolId);

                        if (protocol != null)
                        {
                            session.ProtocolItems = protocol.Items.Select(y => y.ToOrganizationProtocolItemModel())
                                .ToList();
                            session.ProtocolName = protocol.Name;
                        }

                        return session;
                    })
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            // A null session, whether from no match or from an exception, closes the screen; Title
            // and Json are still set afterward, with a null Code.
            if (thisSession == null)
            {
                await CloseViewModel();
            }

            Title = thisSession?.Name;

            // URL and session travel in one object, so the view reads a single payload.
            var jsonBuild = JsonConvert.SerializeObject(new ShareCodeViewVueModel
            {
                CodeUrl = CodeUrl,
                Code = thisSession
            });

            Json = jsonBuild;
        }

        /// <summary>
        /// The sheet holds only a title and Cancel.
        /// </summary>
        public override async Task ShowActions()
        {
            var build = new ActionSheetConfig()
                .SetTitle("Patient Actions");

            build = build.SetCancel("Cancel");

            Dialogs.ActionSheet(build);
        }
    }

    /// <summary>
    /// Shape of the JSON in Json: the matched session and the share URL.
    /// </summary>
    public class ShareCodeViewVueModel
    {
        public SessionModel Code { get; set; }

        public string CodeUrl { get; set; }
    }
}
