/*
 * Backs a list of profiles within one group. Prepare stores the group and the code-creation flag,
 * Initialize loads the matching Realm groups and the current account's flags, and subclasses build
 * the lists in UpdateInfo. While the screen is visible, a messenger subscription reruns UpdateInfo
 * on each SyncMessage, and ViewDisappeared and ViewDestroy dispose it. SetDemandFlag turns a
 * profile's latest demands into status flags and one icon name, and ShowAddProfile opens the
 * new-profile editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using MvvmCross.Commands;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Base;
using Group = Ixvabex.Mobile.Core.Entities.Group;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Realms;
using System.Collections.Specialized;
using Ixvabex.Mobile.Core.Utils.MessengerModels;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
	/// <summary>
	/// NonRealmGroupModel may be null, in which case GroupId becomes -1.
	/// </summary>
	public class ProfilesListParameters
	{
		public NonRealmGroupModel NonRealmGroupModel { get; set; }
		public bool IsShownForCodeCreation { get; set; } = false;
	}

	public abstract class AbstractProfilesViewModel : BaseViewModel<ProfilesListParameters>
	{
		#region Model Properties
		private string _json;
		public int SelectedAccountId { get; set; }
		protected NonRealmGroupModel SelectedNonRealmGroup { get; set; }
		public bool IsShownForCodeCreation { get; set; }
		/// <summary>
		/// -1 stands for no selected group; Initialize then queries groups with Id -1, and
		/// ShowAddProfile sends no group.
		/// </summary>
		public int GroupId => SelectedNonRealmGroup?.Id ?? -1;

		public string Json
		{
			get { return _json; }
			set
			{
				SetProperty(ref _json, value);
			}
		}
		private string _title;
		protected IRealmCollection<Group> Groups { get; set; }

		public string Title
		{
			get { return _title; }
			protected set
			{
				SetProperty(ref _title, value);
			}
		}
		
		private IList<ProfileListWithStatusModel> _vueProfiles;

		public IList<ProfileListWithStatusModel> VueProfiles
		{
			get
			{
				return _vueProfiles;
			}
			set
			{
				SetProperty(ref _vueProfiles, value); ;
			}
		}

		private IList<ProfileCellModel> _profiles;

		public IList<ProfileCellModel> Profiles
		{
			get
			{
				return _profiles;
			}
			set
			{
				SetProperty(ref _profiles, value);
			}
		}

		private string _filterText = string.Empty;
		/// <summary>
		/// Setting the filter skips SetProperty, so FilterText itself raises no notification;
		/// instead it reruns UpdateInfo and then notifies HasProfiles, which depends on the rebuilt
		/// Profiles.
		/// </summary>
		public string FilterText
		{
			get { return _filterText; }
			set
			{
				_filterText = value;
				UpdateInfo();

				RaisePropertyChanged(() => HasProfiles);
			}
		}
		public bool IsSafetyCoach { get; set; }
		/// <summary>
		/// This is true for single-profile users even when Profiles is empty.
		/// </summary>
		public bool HasProfiles => Profiles.Any() || App.IsSingleProfileUser;
		
		public MvxSubscriptionToken _syncSubscriptionToken;		  
		#endregion Model Properties


		#region Services
		protected TestingService testingService { get; }
		protected ProtocolService protocolService { get; }
        protected TestAndCodeBuilderService _testAndCodeBuilderService { get; }
		#endregion Services

		#region Commands
		public IMvxAsyncCommand ShowActionsCommand { get; }
		#endregion Commands

		public AbstractProfilesViewModel()
		{            
			ShowActionsCommand = new MvxAsyncCommand(ShowActions);
			// Services are resolved from the MvvmCross IoC container at construction, so they must
			// be registered before any subclass is created.
			testingService = Mvx.IoCProvider.Resolve<TestingService>();
			protocolService = Mvx.IoCProvider.Resolve<ProtocolService>();
            _testAndCodeBuilderService = Mvx.IoCProvider.Resolve<TestAndCodeBuilderService>();
		}

		/// <summary>
		/// MvvmCross calls Prepare before Initialize, so GroupId is already known when Initialize
		/// queries Groups.
		/// </summary>
		public override void Prepare(ProfilesListParameters parameter)
		{
			SelectedNonRealmGroup = parameter.NonRealmGroupModel;
			IsShownForCodeCreation = parameter.IsShownForCodeCreation;
		}

		public override async System.Threading.Tasks.Task Initialize()
		{
			await base.Initialize();
			var realm = App.GetRealmInstance();
			Groups = realm.All<Group>().Where(i => i.Id == GroupId).AsRealmCollection();

			var account = App.GetCurrentAccount(realm);
			if (account != null)
			{
				IsSafetyCoach = account.IsSafetyCoach;
				SelectedAccountId = account.Id;
			}
		}

		public override void ViewAppeared()
		{
			// If the group belongs to an organization other than App.CurrentOrgId, the screen
			// closes itself instead of subscribing; a null group never closes it.
			if (SelectedNonRealmGroup != null && SelectedNonRealmGroup.OrganizationId != App.CurrentOrgId)
			{
				Navigation.Close(this);
			}
			else
			{
				base.ViewAppeared();
				// The handler runs on a thread-pool thread, so UpdateInfo is called off the UI
				// thread; the stored token keeps the subscription until it is disposed.
				_syncSubscriptionToken = MessengerHub.SubscribeOnThreadPoolThread<SyncMessage>((message) => { UpdateInfo(); });
            }
		}
		
		protected abstract void UpdateInfo(object sender = null, NotifyCollectionChangedEventArgs e = null);
		public abstract System.Threading.Tasks.Task HandleProfileSelected(ProfileListModel profile);
		public abstract System.Threading.Tasks.Task ShowProfileNew(ProfileListModel profileId);
		
		/// <summary>
		/// An empty list leaves the profile untouched. Otherwise the icon follows the priority
		/// failed, missed, scheduled, passed: a profile with both a failed (status id 4) and a
		/// missed demand gets RedX, and one with none of the four gets an empty name.
		/// </summary>
		protected void SetDemandFlag(ProfileCellModel profile, List<ProfileTestDemand> latestDemandList)
		{
			if (latestDemandList.Any())
			{
				profile.HasFailedTest = latestDemandList.Any(x => x.DemandStatusId == 4);
				profile.HasMissedTest = latestDemandList.Any(x => x.IsMissed());
				profile.HasScheduledTest = latestDemandList.Any(x => x.IsScheduled());
				profile.HasPassedTest = latestDemandList.Any(x => x.IsPassedOrDismissed());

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

				// On Android the name is lowercased, so GreenCheck becomes greencheck.
				profile.FlagImageName = Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android ? flagImageName.ToLower() : flagImageName;
			}
		}

		protected abstract IEnumerable<ProfileCellModel> AddDemandInfo(IEnumerable<ProfileCellModel> profiles,
			bool includeEvents = true, bool includeLastTest = true);

		public abstract System.Threading.Tasks.Task ShowActions();

		protected async System.Threading.Tasks.Task ShowAddProfile()
		{
			// Without internet access only an error alert is shown, and a failure to show it is
			// logged rather than thrown.
			if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
			{
				try
				{
					Dialogs.Alert("You are not connected to the Internet. Please try again.", "Error");
				}
				catch (Exception ex)
				{
					DebugHelper.DebugException(ex, false);
				}

				return;
			}
			var manageParams = new NewManageProfileViewModelParameters()
			{
				ProfileId = 0,
				IsNewProfile = true,
				CreatedInGroupId = GroupId > 0 ? GroupId : (int?) null
			};

			await Navigation.Navigate<AbstractNewManageProfileViewModel, NewManageProfileViewModelParameters>(
				manageParams,
				new MvxBundle(new Dictionary<string, string>
					{{"TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen"}}));
		}
		
		public override void ViewDisappeared()
		{
			base.ViewDisappeared();
			try
			{
				// Disposal errors are swallowed. ViewDestroy repeats the disposal, and the
				// null-conditional covers a screen that closed in ViewAppeared before subscribing.
				_syncSubscriptionToken?.Dispose();
			}
			catch (Exception ex)
			{
			}
		}
		
		public override void ViewDestroy(bool viewFinishing = true)
		{
			try
			{
				_syncSubscriptionToken?.Dispose();
			}
			catch (Exception ex)
			{
			}

			base.ViewDestroy(viewFinishing);
		}
	}
}
