/*
 * Builds the JSON for a screen that creates or edits a profile, and turns the screen's edited
 * profile back into a saved entity. Each time the view appears, LoadProfile reads the profile for
 * ProfileId from Realm, or starts a new one in the current organization. It removes group id -1
 * from the profile and from the group list, then serializes both with the protocols into Json.
 * UpdateAccountProfiles then serializes the linked account records into AccountProfilesJson.
 * SaveProfile maps the edited profile back to a Profile and saves it through App. It then
 * navigates according to whether a baseline session is active and whether an existing profile was
 * being edited.
 */
using ProfileAdditionalDataModel = Ixvabex.Mobile.Core.Models.ProfileAdditionalDataModel;
using MvvmCross;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Realms;
using Ixvabex.Common.Libraries.TestData;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class NewManageProfileViewModel : AbstractNewManageProfileViewModel
    {
        private IList<NonRealmGroupModel> _groups;
        
        /// <summary>
        /// Shown as the loading text while SaveProfile runs. Language codes "ES" and "FR" get their
        /// own text; any other code, or a null App, falls back to English.
        /// </summary>
        private string savingText
        {
            get
            {
                if (App?.CurrentLanguageCode == "ES")
                {
                    return "Guardando...";
                }

                if (App?.CurrentLanguageCode == "FR")
                {
                    return "Sauvegarder...";
                }

                return "Saving...";
            }
        }

        /// <summary>
        /// Follows the same language rule as savingText. It is read only by Title when no existing
        /// profile is being edited.
        /// </summary>
        private string createProfileText
        {
            get
            {
                if (App?.CurrentLanguageCode == "ES")
                {
                    return "Crear una cuenta";
                }

                if (App?.CurrentLanguageCode == "FR")
                {
                    return "Créer un compte";
                }

                return "Create Profile";
            }
        }

        /// <summary>
        /// A ProfileId above 0 means an existing profile is being edited. A null Parameter, 0 or a
        /// negative id gives the localized create text, while "Edit Profile" is returned in English
        /// for every language.
        /// </summary>
        public string Title => Parameter?.ProfileId > 0 ? "Edit Profile" : createProfileText;

        /// <summary>
        /// Uses the same fallback as the other texts: "ES" and "FR" are translated, and every other
        /// code gets English.
        /// </summary>
        public string CancelButtonLabel
        {
            get
            {
                if (App?.CurrentLanguageCode == "ES")
                {
                    return "Cancelar";
                }

                if (App?.CurrentLanguageCode == "FR")
                {
                    return "Annuler";
                }

                return "Cancel";
            }
        }

        public IList<NonRealmGroupModel> Groups
        {
            get => _groups;
            private set => SetProperty(ref _groups, value);
        }

        private string _accountProfilesJson;

        /// <summary>
        /// The accounts linked to this profile, which the view passes to window.updateAccountProfiles.
        /// </summary>
        public string AccountProfilesJson
        {
            get => _accountProfilesJson;
            private set => SetProperty(ref _accountProfilesJson, value);
        }

        public NewManageProfileViewModel()
        {
        }



        public override async Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// Runs on every appearance, so Json and AccountProfilesJson are rebuilt from Realm each
        /// time. The profile load finishes before the account records are read.
        /// </summary>
        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            await LoadProfile();
            await UpdateAccountProfiles();
        }

        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            var realm = App.GetRealmInstance();
            App.GetCurrentAccountProfile(realm);
        }


        /// <summary>
        /// Runs synchronously and returns an already completed task. Each matching AccountProfile
        /// becomes an object with Id, AccountId, ProfileId and the linked account's email, which is
        /// null when no account is linked. No match gives an empty JSON array.
        /// </summary>
        private Task UpdateAccountProfiles()
        {
            var accountProfiles = App.GetRealmInstance().All<AccountProfile>().Where(x => x.ProfileId == ProfileId).ToList();
            AccountProfilesJson = JsonConvert.SerializeObject(accountProfiles.Select(x => new { x.Id, x.AccountId, x.ProfileId, x.Account?.Email }));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Any exception thrown while building the model is caught and ignored, so Json keeps
        /// whatever value it had before.
        /// </summary>
        private async Task LoadProfile()
        {
            try
            {
                var realm = App.GetRealmInstance();

                var profile = realm.All<Profile>().FirstOrDefault(x => x.Id == ProfileId);
                // When no stored profile has this id, as for a new profile, an unsaved Profile is
                // made in the current organization. If the screen was opened from a group, that
                // group is preselected.
                if (profile == null)
                {
                    profile = new Profile
                    {
                        OrganizationId = App.CurrentOrgId,
                    };
                    if (CreatedInGroupId.HasValue)
                    {
                        profile.GroupIds = new List<int> { CreatedInGroupId.Value };
                    }
                }

               

                var nonRealmGroups = await App.GetNonRealmAllGroups();
                // A profile that Realm manages gets its GroupIds rebuilt from its stored Groups
                // relation. The id list sent to the view therefore matches the relationships held
                // in the database.
                if (profile.IsManaged)
                {
                    profile.GroupIds = profile.Groups.Select(x => x.Id).ToList();
                }
                // Id -1 marks the Off-Field group named in SaveProfile, and it is kept out of the
                // profile's group ids shown to the view.
                if (profile.GroupIds.Any(x => x == -1))
                {
                    profile.GroupIds.Remove(-1);
                }

                // The Off-Field group is also taken out of the selectable groups. A null or empty
                // list is passed through unchanged.
                if (nonRealmGroups != null && nonRealmGroups.Any())
                {
                    var offGroup = nonRealmGroups.FirstOrDefault(x => x.Id == -1);

                    if (offGroup != null)
                    {
                        nonRealmGroups.Remove(offGroup);
                    }
                }

                // Protocols are fetched with GetNonRealmOrganizationProtocols(false). IsNewProfile
                // and IsAccountCreationEnabled come from the base view model.
                Json = JsonConvert.SerializeObject(new ManageProfileModel
                {
                    Profile = ToManageProfileProfile(profile),
                    IsNewProfile = IsNewProfile,
                    Groups = nonRealmGroups,
                    Protocols = App.GetNonRealmOrganizationProtocols(false),
                    CreatedInGroupId = CreatedInGroupId,
                    IsAccountCreationEnabled = IsAccountCreationEnabled
                });

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Called with the profile the view edited. On a failed save it returns with no navigation,
        /// so the screen stays open.
        /// </summary>
        public async Task SaveProfile(ManageProfileProfile profile)
        {
            var realm = await App.GetRealmInstanceAsync();

            var model = ToProfile(profile);
            model.OrganizationId = App.CurrentOrgId;

            // Override Off-Field group assignment if the client selects another group
            if (profile.GroupIds.Any())
            {
                if (profile.GroupIds.Any(x => x == -1))
                {
                    profile.GroupIds.Remove(-1);
                }
            }

            ShowLoading(savingText);

            // With an active baseline session, the session's id is passed along with the save.
            // Otherwise the profile is saved on its own.
            var saveResult = App.CurrentBaselineSession != null ? await App.SaveAsync(model, App.CurrentBaselineSession.Id) : await App.SaveAsync(model);

            HideLoading();

            if (saveResult.IsFailure)
            {
                return;
            }

            // The saved profile is attached to the baseline session inside a Realm write
            // transaction, because Realm objects can only be changed within one.
            // FootballMultiMetric, SoccerMultiMetric and PlyometricsInfared open the procedure
            // with an animated appear transition, and every other session type uses the default.
            if (App.CurrentBaselineSession != null)
            {
                realm.Write(() => App.CurrentBaselineSession.Profile = saveResult.Value);

                switch (App.CurrentBaselineSession.BaselineSessionTypeId)
                {
                    case (int)BaselineSessionTypes.FootballMultiMetric:
                    case (int)BaselineSessionTypes.SoccerMultiMetric:
                    case (int)BaselineSessionTypes.PlyometricsInfared:
                        await Navigation.Navigate<BaselineProcedureViewModel>(new MvxBundle(new Dictionary<string, string> { { "TransitionModeKey", "TransitionModeAppearAnimated" } }));
                        break;
                    default:
                        await Navigation.Navigate<BaselineProcedureViewModel>();
                        break;
                }
            }
            else if (saveResult.Value?.Id != null && saveResult.Value.Id != 0)
            {
                // Reached only without a baseline session and with a saved id other than 0. When
                // an existing profile was edited, the screen closes. When a profile was created,
                // the new profile's page opens with an animated transition.
                var profileParameters = new ProfileViewModelParameters
                {
                    ProfileId = saveResult.Value.Id,
                    IsOrgConnect = false
                };
                if (Parameter?.ProfileId != null && Parameter?.ProfileId != 0)
                {
                    await Navigation.Close(this);
                }
                else
                {
                    await Navigation.Navigate<AbstractProfileViewModel, ProfileViewModelParameters>(profileParameters,
                        new MvxBundle(new Dictionary<string, string> { { "TransitionModeKey", "TransitionModeAppearAnimated" } }));
                }
            }
        }

        /// <summary>
        /// AdditionalData is parsed from JSON. An empty or unparsable value leaves a default
        /// ProfileAdditionalDataModel, and parse errors go to DebugException. GroupIds is copied
        /// into a new list, so edits to the view model's list do not change the entity's list.
        /// ProtocolId maps to DefaultOrganizationProtocolId.
        /// </summary>
        private static ManageProfileProfile ToManageProfileProfile(Profile model)
        {
            var addData = new ProfileAdditionalDataModel();
            if (!string.IsNullOrEmpty(model.AdditionalData))
            {
                try
                {
                    addData = JsonConvert.DeserializeObject<ProfileAdditionalDataModel>(model.AdditionalData);
                }
                catch (Exception ex)
                {
                    ex.DebugException();
                }
            }

            var mappedProfile = new ManageProfileProfile()
            {
                AccountEmail = model.AccountEmail,
                AccountPassword = model.AccountPassword,
                AdditionalData = addData,
                BaselineStartDate = model.BaselineStartDate,
                BirthDate = model.BirthDate,
                ExternalId = model.ExternalId,
                FirstName = model.FirstName,
                LastName = model.LastName,
                Gender = model.Gender,
                GraduationYear = model.GraduationYear,
                Height = model.Height,
                Id = model.Id,
                Weight = model.Weight,
                GroupIds = new List<int>(model.GroupIds),
                IsInactive = model.IsInactive,
                OrganizationId = model.OrganizationId,
                DefaultOrganizationProtocolId = model.ProtocolId
            };

            return mappedProfile;
        }
        /// <summary>
        /// This is the reverse of ToManageProfileProfile. AdditionalData is serialized back to a
        /// JSON string, and a null Id becomes 0, for example Id null gives 0 for a profile that has
        /// not been saved yet.
        /// </summary>
        private static Profile ToProfile(ManageProfileProfile model)
        {
            var mappedProfile = new Profile()
            {
                AccountEmail = model.AccountEmail,
                AccountPassword = model.AccountPassword,
                AdditionalData = JsonConvert.SerializeObject(model.AdditionalData),
                BaselineStartDate = model.BaselineStartDate,
                BirthDate = model.BirthDate,
                ExternalId = model.ExternalId,
                FirstName = model.FirstName,
                LastName = model.LastName,
                Gender = model.Gender,
                // A graduation year of 1 or less is stored as empty.
                GraduationYear = model.GraduationYear <= 1 ? null : model.GraduationYear,
                Height = model.Height,
                Id = model.Id ?? 0,
                Weight = model.Weight,
                GroupIds = model.GroupIds,
                IsInactive = model.IsInactive,
                OrganizationId = model.OrganizationId,
                ProtocolId = model.DefaultOrganizationProtocolId
            };

            return mappedProfile;
        }

    }
}
