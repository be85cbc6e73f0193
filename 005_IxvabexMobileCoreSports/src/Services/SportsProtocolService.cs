/*
 * Sports-edition protocol service that turns regulation measures into an ordered list of test view
 * models and starts baseline testing for a profile. BeginTestingProcess branches on account type.
 * Coach accounts skip the builder screen and go straight to ProceedToTestsFromTestBuilder with
 * measure 1014. Other accounts are sent to TestBuilderViewModel. ProceedToTestsFromTestBuilder
 * checks that the app version is new enough, then ShowTestBaselineProcedure sets a new session on
 * App and opens the baseline procedure. App carries the shared state: CurrentMeasures,
 * CurrentBaselineSession and the Current* settings that GetRefreshedTestViewModels reads back.
 */
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using Realms;
using Ixvabex.Common.Libraries;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Version = System.Version;

namespace Ixvabex.Mobile.Core.Sports.Services
{
    public class SportsProtocolService : ProtocolService
    {
        /// <summary>
        /// The cast throws InvalidCastException when App is not a SportsAppService.
        /// </summary>
        public SportsAppService SportsApp => (SportsAppService)App;

        protected override TestViewModel GetSymptomsViewModel()
        {
            return new SymptomsViewModel();
        }

        /// <summary>
        /// Builds the measure view models first, then puts a SymptomsViewModel in front when
        /// symptomsEnabled is true. The list is returned only after PopulateNextViewModels has
        /// processed it.
        /// </summary>
        public override List<TestViewModel> MeasuresToViewModels(IEnumerable<RegulationMeasure> measures, bool includeInspectionTimePractice = false, bool symptomsEnabled = true, int cuedStroopSetNumber = 1)
        {
            List<TestViewModel> viewModels = PopulateProtocolTestViewModels(measures, includeInspectionTimePractice, cuedStroopSetNumber);

            // most tests will want to add the symptoms test first thing
            if (symptomsEnabled)
            {
                // Inserting at index 0 before PopulateNextViewModels runs makes symptoms the first
                // entry of the list it processes.
                viewModels.Insert(0, new SymptomsViewModel());
            }

            return PopulateNextViewModels(viewModels);
        }

        /// <summary>
        /// A null or invalid profile ends the call without navigating. Because the method is async
        /// void, callers cannot await it.
        /// </summary>
        public override async void BeginTestingProcess(Profile profile, IUserDialogs dialogs)
        {
            if (profile == null || !profile.IsValid)
                return;

            App.GetCurrentOrganization();

            if(App.AccountTypeId == (int)Enums.AccountType.Coach)
            {
                Realm realm = App.GetRealmInstance();

                // All measures are materialized into a list first. The Id 1014 filter below then
                // runs over this in-memory list.
                var measures = realm.All<RegulationMeasure>().ToList();
                // protocol may be null if no protocol has LegacyProtocolId 28, and
                // ProceedToTestsFromTestBuilder then runs without symptoms and with no protocol id.
                var protocol = realm.All<OrganizationProtocol>().FirstOrDefault(x => x.LegacyProtocolId == 28);

                // Where is deferred, so CurrentMeasures stays a query over that list and is
                // filtered again each time it is read, including by GetRefreshedTestViewModels. If
                // no measure has Id 1014, the tests get an empty list.
                App.CurrentMeasures = measures.Where(x => x.Id == 1014);

                // IsFullAssessment false makes ShowTestBaselineProcedure pick the
                // FakeCodeScreening session type, and IsNonBaseline false is carried into the
                // session.
                var testBuilder = new TestAndCodeBuilderModel
                {
                    Name = null,
                    Profile = profile,
                    Protocol = protocol,
                    IsFullAssessment = false,
                    IsNonBaseline = false
                };

                await ProceedToTestsFromTestBuilder(testBuilder, App.CurrentMeasures.ToList(), dialogs);
            }
            else
            {
                if (profile == null || !profile.IsValid)
                    return;
                var parameters = new TestBuilderViewModelParameters { ProfileId = profile.Id };

                await this.Navigation.Navigate<TestBuilderViewModel, TestBuilderViewModelParameters>(parameters, new MvxBundle(new Dictionary<string, string> { { "TransitionModeKey", "TransitionModeAppearAnimated" } }));
            }
        }

        /// <summary>
        /// Returns IsProceedingToTest false for a missing or invalid profile, or when the app is
        /// too old. It returns true only after the baseline navigation has been awaited.
        /// </summary>
        public async Task<ShowTestResponse> ProceedToTestsFromTestBuilder(TestAndCodeBuilderModel testBuilder, List<RegulationMeasure> selectedMeasures, IUserDialogs dialogs)
        {
            var profile = testBuilder?.Profile;
            if (profile == null || !profile.IsValid)
                return new ShowTestResponse { IsProceedingToTest = false };

            // new Version throws if DeviceManager.AppVersion is not a parsable version string.
            var appVersion = new Version(DeviceManager.AppVersion);
            var tests = MeasuresToTestTypes(selectedMeasures);
            var requiredAppVersion = this.App.GetRequiredAppVersion(tests);

            // A positive CompareTo means the required version is newer. For example, required
            // 2.5.0 against app 2.4.1 gives 1, so the alert is shown and testing stops.
            if (requiredAppVersion.CompareTo(appVersion) > 0)
            {
                var protocolOrProfile = App.GetCurrentOrganization().DynamicProtocolsEnabled ? "protocol" : "profile";
                // Every platform other than Android is told to use the App Store.
                var platformAppStore = DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android ? "Google Play Store" : "App Store";

                var message = $"The {protocolOrProfile} you have selected is not supported for the version of Ixvabex App. Please go to the {platformAppStore} and update to version {requiredAppVersion} or later, or select a different {protocolOrProfile}.";
                await dialogs.AlertAsync(message, "Update Required");
                return new ShowTestResponse { IsProceedingToTest = false };
            }

            // Without a protocol, symptoms default to false and protocolId is null.
            var symptoms = testBuilder.Protocol?.SymptomsEnabled ?? false;
            var isNonBaseline = testBuilder.IsNonBaseline;
            var protocolId = testBuilder.Protocol?.Id;
            await ShowTestBaselineProcedure(profile, selectedMeasures, isNonBaseline, symptoms, protocolId, testBuilder.Name, testBuilder.IsFullAssessment);
            return new ShowTestResponse { IsProceedingToTest = true };
        }

        /// <summary>
        /// Replaces App.CurrentBaselineSession with an unsaved session (Id 0). The session holds
        /// snapshot lists of every RegulationMeasure and OrganizationSurvey in the realm. It is set
        /// before the blueprint is built and before navigation starts.
        /// </summary>
        protected async Task ShowTestBaselineProcedure(Profile profile, List<RegulationMeasure> selectedMeasures, bool isNonBaseline, bool symptomsEnabled, int? protocolId, string testName = null, bool isAssessment = false)
        {
            var realm = App.GetRealmInstance();
            App.CurrentBaselineSession = new BaselineSession
            {
                Id = 0,
                ShowResultsAfterSession = true,
                BaselineSessionTypeId = isAssessment ? (int)Entities.BaselineSessionTypes.FakeCodeAssessment : (int)Entities.BaselineSessionTypes.FakeCodeScreening,
                IsNonBaseline = isNonBaseline,
                Organization = null,
                OrganizationId = App.CurrentOrgId,
                OrganizationProtocol = null,
                ProtocolId = protocolId,
                Profile = profile,
                ProfileId = profile.Id,
                RegulationMeasures = realm.All<RegulationMeasure>().ToList(),
                OrganizationSurveys = realm.All<OrganizationSurvey>().ToList(),
            };

            var blueprint = BuildTestBlueprint(profile, selectedMeasures, isNonBaseline, symptomsEnabled, protocolId, testName, isAssessment);
            // start the test
            await Navigation.Navigate<BaselineProcedureViewModel, BaselineProcedureParameters> (new BaselineProcedureParameters { SessionBlueprint = blueprint }, new MvxBundle (new Dictionary<string, string> { { "TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen" } }));
        }

        /// <summary>
        /// Rebuilds from the measures and settings kept on App, always with symptomsEnabled false,
        /// so the refreshed list never starts with a SymptomsViewModel.
        /// </summary>
        public override List<TestViewModel> GetRefreshedTestViewModels()
        {
            return MeasuresToViewModels(App.CurrentMeasures, App.CurrentTestIncludeInspectionPractice, false, App.CurrentCuedStroopSetNumber);
        }
    }
}
