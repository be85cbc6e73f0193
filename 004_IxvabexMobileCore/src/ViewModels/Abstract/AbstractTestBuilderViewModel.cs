/*
 * Base view model for the test setup screen. Prepare receives a profile id, initializes the shared
 * test-and-code builder for that profile and marks it as non-baseline. On each appearance, the
 * builder's model is serialized to JSON for the view. Prepare must run before the view appears,
 * because UpdateData reads ProfileId from the stored parameter. The builder, protocol and data
 * services are resolved from the IoC container in the constructor. Subclasses supply
 * ContinueToTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Realms;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.ViewModels.Base;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
	public abstract class AbstractTestBuilderViewModel : BaseViewModel<TestBuilderViewModelParameters>
	{
		#region Fields, Properties and Constructors

		private string _json;
		protected readonly ProtocolService ProtocolService;
		private IList<NonRealmGroupModel> _groups;

		public TestBuilderViewModelParameters Parameter { get; set; }

		protected int ProfileId => Parameter.ProfileId;

		public IMvxAsyncCommand DismissCommand { get; protected set; }

		public string Json
		{
			get { return _json; }
			set
			{
				SetProperty(ref _json, value);
				RaisePropertyChanged(() => Json);
			}
		}

		public new string Title { get; } = "Test Setup";

		public bool IsSaveClicked { get; set; }

		protected TestAndCodeBuilderService TestAndCodeBuilderService { get; set; }

		protected DataService Data { get; }

		public IList<NonRealmGroupModel> Groups
		{
			get => _groups;
			private set
			{
				SetProperty(ref _groups, value);
			}
		}

		public AbstractTestBuilderViewModel()
		{
			TestAndCodeBuilderService = Mvx.IoCProvider.Resolve<TestAndCodeBuilderService>();
			ProtocolService = Mvx.IoCProvider.Resolve<ProtocolService>();
			Data = Mvx.IoCProvider.Resolve<DataService>();
			DismissCommand = new MvxAsyncCommand(async () =>
			{
				await Navigation.Close(this);
			});
		}
		#endregion

		#region Methods
		public override async Task Initialize()
		{
			await base.Initialize();
		}

		public override void Prepare(TestBuilderViewModelParameters parameter)
		{
			Parameter = parameter;
			TestAndCodeBuilderService.InitializeCurrentTestBuilder(parameter.ProfileId);
			TestAndCodeBuilderService.CurrentTestAndCodeBuilder.IsNonBaseline = true;
		}

		/// <summary>
		/// Runs on every appearance, so Json is rebuilt from the builder's current state whenever
		/// the view returns.
		/// </summary>
		public override async void ViewAppearing()
		{
			base.ViewAppearing();
			await UpdateData();
		}

		public override async void ViewAppeared()
		{
			base.ViewAppeared();
		}

		private async Task UpdateData()
		{
			try
			{
				var realm = App.GetRealmInstance();
				var profile = realm.All<Profile>().FirstOrDefault(x => x.Id == ProfileId);
				// If no stored profile has this id, the screen is closed.
				if (profile == null)
				{
					await Navigation.Close(this);
				}

				// Assigning through the Json property raises change notification, so the bound
				// view receives the new model.
				var model = TestAndCodeBuilderService.BuildTestBuilderJsonModel();
				Json = JsonConvert.SerializeObject(model);
			}
			catch (Exception ex)
			{
			}
		}

		public async Task GoToEventBuilder()
		{
			// Passes the same profile id with IsEventBuilderOnly false; the bundle entry requests
			// an animated appear transition.
			await Navigation.Navigate<EventBuilderViewModel, EventBuilderParameters>(new EventBuilderParameters { IsEventBuilderOnly = false, ProfileId = ProfileId }, new MvxBundle(new Dictionary<string, string>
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

		public abstract Task ContinueToTests();

		/// <summary>
		/// Replaces the service's current builder, so the next UpdateData serializes this model.
		/// </summary>
		public async Task UpdateTestBuilder(TestAndCodeBuilderModel model)
		{
			TestAndCodeBuilderService.CurrentTestAndCodeBuilder = model;
		}
		#endregion
	}

	/// <summary>
	/// Carries the profile id from the navigating screen into Prepare.
	/// </summary>
	public class TestBuilderViewModelParameters
	{
		public int ProfileId { get; set; }
	}
}
