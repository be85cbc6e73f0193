/*
 * Builds the profile list for one group, or for every profile of the selected organization when no
 * group was passed, and serializes a minimal form of it into Json together with the code-creation
 * flag. Prepare stores the group and mode, Initialize reads the current account, and ViewAppeared
 * subscribes to sync messages so that every sync reruns UpdateInfo. ViewDisappeared and
 * ViewDestroy dispose that subscription. A selected profile either opens the profile view, after a
 * birth-date check in shared-device mode, or is written into the shared test-and-code builder.
 */
using Newtonsoft.Json;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Acr.UserDialogs;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Ixvabex.Mobile.Core.Services;
using Xamarin.Essentials;
using MvvmCross;
using Ixvabex.Mobile.Core.Utils.MessengerModels;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
	public class ProfilesViewModel : AbstractProfilesViewModel
	{
		private string _json;
		private string _title;
		private IList<ProfileListMinimalModel> _vueProfiles;
		private IList<ProfileCellModel> _profiles;
		/// <summary>
		/// Set on each ViewAppeared and disposed in ViewDisappeared and ViewDestroy, so a sync only
		/// rebuilds the list while the view is shown.
		/// </summary>
		public MvxSubscriptionToken _syncSubscriptionToken;

		public int SelectedAccountId { get; set; }

		protected NonRealmGroupModel SelectedNonRealmGroup { get; set; }
				
		public bool IsShownForCodeCreation { get; set; }

		/// <summary>
		/// -1 means no group: UpdateInfo then lists all profiles of the organization, and
		/// ShowAddProfile sends no group id.
		/// </summary>
		public int GroupId => SelectedNonRealmGroup?.Id ?? -1;

		public string Json
		{
			get => _json;
			set => SetProperty(ref _json, value);
		}

		protected IRealmCollection<Group> Groups { get; set; }

		public string Title
		{
			get => _title;
			protected set => SetProperty(ref _title, value);
		}

		public IList<ProfileListMinimalModel> VueProfiles
		{
			get => _vueProfiles;
			set => SetProperty(ref _vueProfiles, value);
		}

		public IList<ProfileCellModel> Profiles
		{
			get => _profiles;
			set => SetProperty(ref _profiles, value);
		}

		public bool IsSafetyCoach { get; set; }

		/// <summary>
		/// Single-profile users count as having profiles even when the list is empty.
		/// </summary>
		public bool HasProfiles => Profiles.Any() || App.IsSingleProfileUser;

		public IMvxAsyncCommand ShowActionsCommand { get; }

		protected TestAndCodeBuilderService _testAndCodeBuilderService { get; }

		/// <summary>
		/// Without a group, the current organization is used.
		/// </summary>
		public int SelectedOrgId => SelectedNonRealmGroup?.OrganizationId ?? App.CurrentOrgId.Value;
		
		public ProfilesViewModel()
		{
			ShowActionsCommand = new MvxAsyncCommand(ShowActions);
			// Shared builder that ProfileSelectedForCodeCreation writes the chosen profile into.
			_testAndCodeBuilderService = MvvmCross.Mvx.IoCProvider.Resolve<TestAndCodeBuilderService>();
		}

		/// <summary>
		/// Runs before Initialize, so GroupId is known when Initialize queries the groups.
		/// </summary>
		public override void Prepare(ProfilesListParameters parameter)
		{
			SelectedNonRealmGroup = parameter.NonRealmGroupModel;
			IsShownForCodeCreation = parameter.IsShownForCodeCreation;
		}

		public override async Task Initialize()
		{
			await base.Initialize();
						
			var realm = App.GetRealmInstance();
			Groups = realm.All<Entities.Group>().Where(i => i.Id == GroupId).AsRealmCollection();

			// The account id stored here is compared in UpdateInfo, which closes the view once
			// another account is current.
			var currentAccount = App.GetCurrentAccount(realm);
			if (currentAccount != null)
			{
				this.IsSafetyCoach = currentAccount.IsSafetyCoach;
				this.SelectedAccountId = currentAccount.Id;
			}

			// Json stays empty until UpdateInfo fills it.
			Json = "";
			await RaisePropertyChanged(Json);
		}

		public override void ViewAppearing()
		{
			base.ViewAppearing();
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();

			if (SelectedNonRealmGroup != null)
			{
				// A group from another organization closes the view before subscribing, so no
				// subscription is left behind.
				if (SelectedNonRealmGroup.OrganizationId != App.CurrentOrgId)
				{
					Navigation.Close(this);
					return;
				}
			}
			// The handler runs on a thread-pool thread, so UpdateInfo can run off the UI thread.
			_syncSubscriptionToken = MessengerHub.SubscribeOnThreadPoolThread<SyncMessage>(message => UpdateInfo());

			// Before the first sync the list stays empty; the first SyncMessage fills it.
			if (App.IsFirstSyncComplete)
			{
				UpdateInfo();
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
		}

		public override void ViewDisappeared()
		{
			base.ViewDisappeared();
			try
			{
				// Disposal errors are ignored. ViewDestroy disposes the same token again.
				_syncSubscriptionToken?.Dispose();

			}
			catch (Exception)
			{

			}
		}

		public override void ViewDestroy(bool viewFinishing = true)
		{
			try
			{
				_syncSubscriptionToken?.Dispose();
			}
			catch (Exception)
			{
			}
			base.ViewDestroy(viewFinishing);
		}

		protected override void UpdateInfo(object sender = null, NotifyCollectionChangedEventArgs e = null)
		{
			// Closes the view when the organization or account differs from the one this list was
			// opened for.
			if (App.GetCurrentOrganization() == null ||
				SelectedOrgId != App.GetCurrentOrganization().Id ||
				App.GetCurrentAccount() == null ||
				SelectedAccountId != App.GetCurrentAccount().Id)
			{
				Navigation.Close(this);
			}
			var realm = App.GetRealmInstance();
			Groups = realm.All<Entities.Group>().Where(i => i.Id == GroupId).AsRealmCollection();

			IEnumerable<Profile> profileList;
			// With no group, the list covers every profile of the selected organization and gets a
			// fixed title.
			if (GroupId == -1)
			{
				profileList = realm.All<Entities.Profile>().Where(x => x.OrganizationId == SelectedOrgId);
				Title = "All Profiles";
			}
			else
			{
				var group = Groups.FirstOrDefault();
				if (group == null)
				{
					// A group that no longer exists leaves the previous list and title in place.
					return;
				}
				profileList = group.Profiles;
				Title = group.Name;
			}

			var profiles = profileList.Select(x => new ProfileCellModel
			{
				Profile = x,
				LastTestDate = x.LastTestDate?.UtcDateTime
			}).ToList();

			// Account type 4 skips demand info, so its cells keep their flags as created.
			if (App.AccountTypeId != 4)
			{
				AddDemandInfo(profiles);
			}

			// Sorting on the negated flag puts true first, because false sorts before true. A
			// failed profile comes before a missed one, and so on down to passed. Profiles with
			// equal flags are ordered by last name, then first name.
			Profiles = profiles
				.OrderBy(i => !i.HasFailedTest)
				.ThenBy(i => !i.HasMissedTest)
				.ThenBy(i => !i.HasScheduledTest)
				.ThenBy(i => !i.HasPassedTest)
				.ThenBy(i => i.Profile.LastName)
				.ThenBy(i => i.Profile.FirstName)
				.ToList();

			VueProfiles = Profiles.Select(x => new ProfileListMinimalModel
			{
				Id = x.Profile.Id.ToString(),
				Name = x.Profile.Name,
				LastTestDate = x.LastTestDate,
				HasOpenEvent = x.HasOpenEvent
			}).ToList();

			// The anonymous object gives the JSON the top-level keys profiles and
			// isShownForCodeCreation.
			string newJson = JsonConvert.SerializeObject(new { profiles = VueProfiles, isShownForCodeCreation = IsShownForCodeCreation });

			Json = newJson;
		}

		public override Task HandleProfileSelected(ProfileListModel profile)
		{
			if (!IsShownForCodeCreation)
			{
				return ShowProfileNew(profile);
			}
			else
			{
				return ProfileSelectedForCodeCreation(profile);
			}
		}

		public async Task ProfileSelectedForCodeCreation(ProfileListModel profile)
		{
			// Id 0 is ignored. Id -1 stores -1 as the code's ProfileId but clears the builder's
			// Profile.
			if (profile.Id != 0)
			{
				_testAndCodeBuilderService.CurrentTestAndCodeBuilder.Code.ProfileId = profile.Id;

				_testAndCodeBuilderService.CurrentTestAndCodeBuilder.Profile = profile.Id == -1 ?
					null : App.GetRealmInstance().All<Profile>().FirstOrDefault(x => x.Id == profile.Id).CloneToNonRealmObject();

				// On Android the view model is not closed here.
				if (DeviceInfo.Platform != DevicePlatform.Android)
				{
					await CloseViewModel();
				}
			}
		}

		public override async Task ShowProfileNew(ProfileListModel profile)
		{
			if (profile == null)
			{
				return;
			}

			ShowLoading("Processing...");

			if (App.IsInSharedDeviceMode)
			{
				DatePromptConfig config = new DatePromptConfig();
				config.Title = "Enter birth date";
				config.OkText = "Confirm Birthdate";
				config.CancelText = "Cancel";
				// All bounds are relative to January 1 of the current UTC year Y. Birth dates from
				// January 2 of Y-100 through January 2 of Y-14 are accepted, and January 2 of Y-25
				// is preselected.
				var now = new DateTime(DateTime.UtcNow.Year, 1, 1);
				config.MinimumDate = now.AddYears(-100).AddDays(1);
				config.MaximumDate = now.AddYears(-14).AddDays(1);
				config.SelectedDate = now.AddYears(-25).AddDays(1);
				config.UnspecifiedDateTimeKindReplacement = DateTimeKind.Utc;
				config.AndroidStyleId = 1;
				config.iOSPickerStyle = iOSPickerStyle.Wheels;
				var result = await Dialogs.DatePromptAsync(config);
				// Only year, month and day are compared, so the time part of either date does not
				// matter; a profile with no birth date never matches.
				if (!result.Ok || profile.BirthDate == null || ((result.SelectedDate.Year != profile.BirthDate.Value.Year || result.SelectedDate.Month != profile.BirthDate.Value.Month ||
					result.SelectedDate.Day != profile.BirthDate.Value.Day)))
				{
					// Cancelling hides the loading indicator silently. A wrong or missing birth
					// date shows a message first.
					if (!result.Ok)
					{
						HideLoading();
						return;
					}
					await Dialogs.ConfirmAsync(new ConfirmConfig().SetTitle("Incorrect Birth Date").SetMessage("Incorrect Birth Date").SetCancelText("Cancel")
						.SetOkText("Ok"));
					HideLoading();
					return;
				}

			}

			// The view is logged before navigating, once the birth-date check, if any, has passed.
			App.TryAddAccountActivityLog(profile.Id, AccountActivityType.PatientProfileViewed);
			var parameters = new ProfileViewModelParameters
			{
				ProfileId = profile.Id,
				IsOrgConnect = false
			};

			HideLoading();
			await Navigation.Navigate<ProfileViewModel, ProfileViewModelParameters>(parameters);
		}

		/// <summary>
		/// Each cell gets at most one demand: the latest one for its profile id. Each cell also
		/// gets an open-event flag. The cells are changed in place and the same sequence is
		/// returned, which is why UpdateInfo can ignore the result.
		/// </summary>
		protected override IEnumerable<ProfileCellModel> AddDemandInfo(IEnumerable<ProfileCellModel> profiles, bool includeEvents = true, bool includeLastTest = true)
		{
			var latestDemandDictionary = App.GetLatestDemandDictionary(DemandType.TestDemandType);
			var openEventDictionary = App.GetOpenEventDictionary();

			foreach (var profile in profiles)
			{
				var profileId = profile.Profile.Id;

				var latestDemandList = new List<ProfileTestDemand>();
				if (latestDemandDictionary.ContainsKey(profileId))
				{
					latestDemandList.Add(latestDemandDictionary[profileId]);
				}
				profile.HasOpenEvent = openEventDictionary.ContainsKey(profileId);

				SetDemandFlag(profile, latestDemandList);
			}
			return profiles;
		}

		public override async Task ShowActions()
		{
			var options = new ActionSheetConfig();
			options.SetTitle("Group Actions");

			options.Add("Add Profile", async () =>
			{
				await ShowAddProfile();
			});
			options.SetCancel("Cancel");
			Dialogs.ActionSheet(options);
		}

		protected void SetDemandFlag(ProfileCellModel profile, List<ProfileTestDemand> latestDemandList)
		{
			// An empty list leaves all flags and the image name untouched. Demand status 4 counts
			// as a failed test.
			if (latestDemandList.Any())
			{
				profile.HasFailedTest = latestDemandList.Any(x => x.DemandStatusId == 4);
				profile.HasMissedTest = latestDemandList.Any(x => x.IsMissed());
				profile.HasScheduledTest = latestDemandList.Any(x => x.IsScheduled());
				profile.HasPassedTest = latestDemandList.Any(x => x.IsPassedOrDismissed());

				// The image follows the same priority as the sort in UpdateInfo. No flag gives an
				// empty name, and Android gets lowercase names, e.g. "RedX" becomes "redx".
				var flagImageName = "";
				if (profile.HasFailedTest)
				{
					flagImageName = "RedX";
				}
				else if (profile.HasMissedTest)
				{
					flagImageName = "OrangeExclamation";
				}
				else if (profile.HasScheduledTest)
				{
					flagImageName = "GrayClock";
				}
				else if (profile.HasPassedTest)
				{
					flagImageName = "GreenCheck";
				}
				profile.FlagImageName = DeviceInfo.Platform == DevicePlatform.Android ? flagImageName.ToLower() : flagImageName;
			}
		}

		protected async Task ShowAddProfile()
		{
			// Without a current organization, account creation is treated as disabled.
			bool isAccountCreationEnabled = App.GetCurrentOrganization()?.EnablePatientAccountCreation ?? false;
			var isInternetAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet;
			// Without internet the form is not opened. If showing the alert fails, the error is
			// only logged.
			if (!isInternetAvailable)
			{
				try
				{
					Dialogs.Alert("You are not connected to the Internet. Please try again.", "Error");
				}
				catch (Exception ex)
				{
					DebugHelper.DebugException(ex);
				}
				return;
			}
			var parameters = new NewManageProfileViewModelParameters()
			{
				ProfileId = 0,
				IsNewProfile = true,
				CreatedInGroupId = GroupId <= 0 ? (int?)null : GroupId,
				IsAccountCreationEnabled = isAccountCreationEnabled
			};
			// The bundle passes the transition key on to the navigation.
			await Navigation.Navigate<AbstractNewManageProfileViewModel, NewManageProfileViewModelParameters>(parameters,
				 new MvxBundle(new Dictionary<string, string> { { "TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen" } }));
		}

	}
}
