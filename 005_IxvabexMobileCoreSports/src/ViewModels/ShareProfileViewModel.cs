/*
 * Shows one profile for sharing. Once the first sync is done, UpdateInfo reads the profile with
 * ProfileId from the local Realm store and serializes its id, name and birth date into Json for
 * the view. When the current organization has IsIxvabexVisaEnabled set, the payload also carries a
 * profile access link, generated once and kept in ProfileAccessLinkUrl. RefreshProfileAccessLink
 * regenerates that link and rebuilds the payload. The screen closes when the account changes or
 * the profile is missing.
 */
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class ShareProfileViewModel : AbstractShareProfileViewModel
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

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
        }

        protected override async Task UpdateInfo(object sender = null, NotifyCollectionChangedEventArgs e = null)
        {
            // No signed-in account, or one other than SelectedAccountId, closes the screen.
            if (App.GetCurrentAccount() == null || SelectedAccountId != App.GetCurrentAccount().Id)
            {
                await Navigation.Close(this);
            }

            var isIxvabexVisaEnabled = App.GetCurrentOrganization().IsIxvabexVisaEnabled;

            IEnumerable<Entities.Profile> profiles = App.GetRealmInstance().All<Entities.Profile>();

            // A missing profile closes the screen and stops before any payload is built.
            var profile = profiles.FirstOrDefault(x => x.Id == ProfileId);

            if (profile == null)
            {
                await Navigation.Close(this);

                return;
            }

            ShareProfileViewVueModel shareModel;

            if (isIxvabexVisaEnabled)
            {
                try
                {
                    // The link is generated only while ProfileAccessLinkUrl is null, so later
                    // UpdateInfo calls reuse it; RefreshProfileAccessLink is the path to a new
                    // one.
                    if (ProfileAccessLinkUrl == null)
                    {
                        ProfileAccessLinkUrl = (await App.GenerateProfileAccessLink(ProfileId)).Value.Link;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure generating the link closes the view model; the payload below is
                    // still built, with ProfileAccessLinkUrl possibly null.
                    _ = ex;

                    await CloseViewModel();
                }

                shareModel = new ShareProfileViewVueModel
                {
                    IsIxvabexVisaEnabled = true,
                    Profile = new ProfileListModel
                    {
                        Id = profile.Id,
                        Name = profile.Name,
                        BirthDate = profile.BirthDate
                    },
                    ProfileAccessLinkUrl = ProfileAccessLinkUrl
                };
            }
            else
            {
                // Without the feature, the link is sent as an empty string and the flag as false.
                shareModel = new ShareProfileViewVueModel
                {
                    IsIxvabexVisaEnabled = false,
                    Profile = new ProfileListModel
                    {
                        Id = profile.Id,
                        Name = profile.Name,
                        BirthDate = profile.BirthDate
                    },
                    ProfileAccessLinkUrl = ""
                };
            }

            Title = profile?.Name;

            // Id, name and birth date are copied into a ProfileListModel, so only those fields of
            // the Realm profile reach the view.
            var jsonBuild = JsonConvert.SerializeObject(shareModel);

            Json = jsonBuild;
        }

        public async Task RefreshProfileAccessLink()
        {
            // Replaces the stored link unconditionally; UpdateInfo then finds it non-null, skips
            // generation and puts the new link into Json.
            ProfileAccessLinkUrl = (await App.GenerateProfileAccessLink(ProfileId)).Value.Link;

            UpdateInfo();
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
    /// Shape of the JSON in Json: the feature flag, the trimmed profile and the access link.
    /// </summary>
    public class ShareProfileViewVueModel
    {
        public bool IsIxvabexVisaEnabled { get; set; }

        public ProfileListModel Profile { get; set; }

        public string ProfileAccessLinkUrl { get; set; }
    }
}
