/*
 * Runs a screen that shows one profile test. Subclasses supply ShowProfileTest and DoneAsync, and
 * listeners follow JsonChanged and property notifications. CurrentOpenProfileTest is the shared
 * state: UpdateCurrentTest fills it from Realm, and the action sheet, note editing outside a
 * baseline session and the exclusion updates all read it. Previous/next navigation walks the
 * profile's tests by ClientId and hands the chosen test back to ShowProfileTest. Server updates
 * show a loading indicator and call App, then refresh the test and alert only when the response
 * reports success.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Exceptions;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Ixvabex.Common.Libraries.WebViews;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System.Collections.Generic;
using MvvmCross;
using Realms;
using MvvmCross.Base;
using MvvmCross.Logging;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.ViewModels.Abstract
{
    /// <summary>
    /// Parameter type of this view model's generic base; either demand status may be null.
    /// </summary>
    public class ProfileTestViewModelParameters
    {
        public int ProfileId { get; set; }
        public string ProfileTestClientId { get; set; }
        public bool IsAfterTest { get; set; }
        public DemandStatus? CovidDemandStatus { get; set; }
        public DemandStatus? CognitiveDemandStatus { get; set; }
        public string ApiErrorMessage { get; set; }
    }

    
    public abstract class AbstractProfileTestViewModel : BaseViewModel<ProfileTestViewModelParameters>
    {
        public bool HideTestView { get; set; } = false;
        public int ProfileId { get; set; }
        public string ProfileTestClientId { get; set; }
        public WebProfileTest Model { get; set; }
        public DemandStatus? CognitiveDemandStatus { get; set; }
        public DemandStatus? CovidDemandStatus { get; set; }
        public string Title { get; protected set; }
        public string SubTitle { get; protected set; }
        public const string ActionTitle = "What would you like to do?";
        public bool IsAfterTest { get; set; }
        public string ApiErrorMessage { get; set; }
        protected ProfileTest CurrentOpenProfileTest { get; set; }
        private bool _isFirstTest;
        private bool _isLastTest;
        public bool IsFirstTest { 
            get => _isFirstTest;
            set => SetProperty(ref _isFirstTest, value);
        }
        public bool IsLastTest { 
            get => _isLastTest;
            set => SetProperty(ref _isLastTest, value);
        }

        private bool _isHeaderOrange;
        public bool IsHeaderOrange {
            get => _isHeaderOrange;
            set => SetProperty(ref _isHeaderOrange, value);
        }
        
        private string _json;
        public string Json
        {
            get
            {
                return _json;
            }
            set
            {
                // Raise is called after SetProperty on every assignment, even when the value is
                // unchanged, so JsonChanged fires each time Json is set.
                SetProperty(ref _json, value);
                _jsonChanged.Raise();
            }
        }
        /// <summary>
        /// Exposed through JsonChanged as IMvxInteraction, which lets listeners subscribe but not
        /// raise; it is protected so subclasses can raise it too.
        /// </summary>
        protected MvxInteraction _jsonChanged = new MvxInteraction();
        public IMvxInteraction JsonChanged => _jsonChanged;
        
        #region Commands
        public IMvxAsyncCommand DoneCommand { get; }
        public IMvxCommand ShowActionsCommand { get; }
        public IMvxCommand PreviousTestCommand { get; }
        public IMvxCommand NextTestCommand { get; }
        public IMvxCommand EditNotesCommand { get; }
        /// <summary>
        /// These are plain strings, not commands: ShowActions raises PropertyChanged with these
        /// names, and nameof yields the field name, so a listener keyed on those names reacts to
        /// the Edit Test and Download Report choices.
        /// </summary>
        public string EditTestCommand = "EditTestCommand";
        public string DownloadPdfCommand = "DownloadPdfCommand";
        #endregion Commands

        #region Actions
        /// <summary>
        /// Called with no arguments from Initialize and after excluding a whole test, with an id
        /// after baseline and result changes, and with the already filtered list from SwitchTest.
        /// </summary>
        protected abstract void ShowProfileTest(int? profileTestId = null, IEnumerable<ProfileTest> profileTests = null);
        protected abstract System.Threading.Tasks.Task DoneAsync();
        #endregion Actions

        /// <summary>
        /// Only delegates are created here and nothing runs; DoneCommand binds to the subclass
        /// override of the abstract DoneAsync.
        /// </summary>
        protected AbstractProfileTestViewModel()
        {
            DoneCommand = new MvxAsyncCommand(DoneAsync);
            PreviousTestCommand = new MvxCommand(PreviousTest);
            NextTestCommand = new MvxCommand(NextTest);
            EditNotesCommand = new MvxCommand(EditNotes);
            ShowActionsCommand = new MvxCommand(ShowActions);
        }

        /// <summary>
        /// Returns true when there is no App, in an impairment build with an active baseline
        /// session, in a sports build with a session whose ShowResultsAfterSession is not true, or
        /// in a sports build without a session when AccountTypeId is 4.
        /// </summary>
        public bool ShouldCloseImmediately()
        {
            if (App == null)
                return true;
            
            var showResultsAfterSession = false;
            // A missing session and a null ShowResultsAfterSession both count as false. Example:
            // in a sports build with a session present and ShowResultsAfterSession null,
            // showResultsAfterSession stays false and the second clause returns true.
            if (App?.CurrentBaselineSession?.ShowResultsAfterSession != null)
                showResultsAfterSession = App.CurrentBaselineSession.ShowResultsAfterSession.Value;
            
            return (AppEnvironment.IsImpairment &&
                    App.CurrentBaselineSession != null) ||
                   (AppEnvironment.IsSports &&
                    App.CurrentBaselineSession != null && !showResultsAfterSession) ||
                   (AppEnvironment.IsSports && App.CurrentBaselineSession == null && App.AccountTypeId == 4);
        }

        public override System.Threading.Tasks.Task Initialize()
        {
            // ShowProfileTest runs synchronously before the base initialization and gets no
            // arguments, so the subclass picks the test from state that is already set.
            ShowProfileTest();
            return base.Initialize();
        }

        public void ShowActions()
        {
            // Nothing is shown when no test is open; this also guards the CurrentOpenProfileTest
            // reads in the handlers below.
            if (CurrentOpenProfileTest?.Id == null)
                return;

            var actionSheetConfig = new ActionSheetConfig()
                .SetTitle(ActionTitle);
            
            // This handler only raises PropertyChanged with the field's name; the edit itself
            // happens in whatever listens for that name.
            actionSheetConfig = actionSheetConfig.Add("Edit Test",
                new Action(async () => { RaisePropertyChanged(nameof(EditTestCommand)); }), null);

            actionSheetConfig = actionSheetConfig.Add("Edit Notes", new Action(EditNotes), null);

            actionSheetConfig = actionSheetConfig.Add("Download Report",
                new Action(async () => { RaisePropertyChanged(nameof(DownloadPdfCommand)); }), null);
            
            // Baseline membership can be changed only when no baseline session is in progress, and
            // the option offered depends on the test's IsNonBaseline flag.
            if (App.CurrentBaselineSession == null)
            {
                if (CurrentOpenProfileTest.IsNonBaseline)
                {
                    actionSheetConfig = actionSheetConfig.Add("Add to Baseline", new Action(async () =>
                    {
                        // Passing false clears IsNonBaseline, which puts the test into the
                        // baseline; on success the same test is reloaded by Id before the alert.
                        var successfulResponse = await App.UpdateProfileTestIsNonBaseline(CurrentOpenProfileTest.Id, false);
                        var message = "";
                        message = "Test successfully added to baseline";
                        
                        HideLoading();
                        if (successfulResponse)
                        {
                            ShowProfileTest(CurrentOpenProfileTest.Id);
                            await Dialogs.AlertAsync(message);
                        }
                    }));
                }
                else
                {
                    actionSheetConfig = actionSheetConfig.Add("Remove from Baseline", new Action(async () =>
                    {
                        // Passing true marks the test as non-baseline; a failed response only
                        // hides the loader and shows no message.
                        var successfulResponse = await App.UpdateProfileTestIsNonBaseline(CurrentOpenProfileTest.Id, true);
                        var message = "";
                        message = "Test successfully removed from baseline";
                        
                        HideLoading();
                        if (successfulResponse)
                        {
                            ShowProfileTest(CurrentOpenProfileTest.Id);
                            await Dialogs.AlertAsync(message);
                        }
                    }));
                }
            }
            
            actionSheetConfig = actionSheetConfig.SetCancel("Cancel");
            Dialogs.ActionSheet(actionSheetConfig);
        }

        /// <summary>
        /// Returns the prompt's text as entered, which can be empty; InputType.Password masks the
        /// input.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetPdfPassword()
        {
            var message = "Please enter a password for your PDF. Leave blank if you prefer no password.";
            var result = await Dialogs.PromptAsync(message, "Enter PDF Password", "Continue", null, "Password", InputType.Password);
            return result.Value;
        }

        /// <summary>
        /// Opens a fixed public symptoms page in the system browser through Xamarin.Essentials.
        /// </summary>
        public async System.Threading.Tasks.Task GoToCdcWebsite()
        {
            await Browser.OpenAsync("https://www.cdc.gov/coronavirus/2019-ncov/symptoms-testing/symptoms.html");
        }
        
        /// <summary>
        /// Because this is async void, callers cannot await it and do not receive its exceptions.
        /// Each result of the open test is updated by its own call, awaited in order.
        /// </summary>
        public async void UpdateProfileTestIsExcluded(bool shouldExclude)
        {
            ShowLoading("Updating...");
            
            // This object only chooses the success message and is never sent.
            var profileTest = new ProfileTest {
                Id = CurrentOpenProfileTest.Id,
                ProfileId = CurrentOpenProfileTest.ProfileId,
                IsExcluded = shouldExclude
            };

            var successfulResponse = true;
            string message;
            // The loop and HideLoading run inside the scope of the object from
            // App.CreateSyncBlocker, which is disposed when the block ends, before the refresh and
            // alert.
            using (App.CreateSyncBlocker()) {
                foreach (var test in CurrentOpenProfileTest.Results) {
                    var profileTestResult = new ProfileTestResult() {
                        Id = test.Id,
                        IsExcluded = shouldExclude
                    };

                    // Each call overwrites successfulResponse, so the refresh and alert depend on
                    // the last result only; with no results the flag stays true and the success
                    // path runs.
                    successfulResponse = await App.UpdateProfileTestResultIsExcluded(
                        CurrentOpenProfileTest.ProfileId,
                        CurrentOpenProfileTest.Id,
                        profileTestResult);
                }

                message = profileTest.IsExcluded ? "Test results successfully excluded" : "Test results successfully included";
                
                HideLoading();
            }
            if (successfulResponse)
            {
                // Refreshes with no id, unlike the other update paths, which pass
                // CurrentOpenProfileTest.Id.
                ShowProfileTest();
                await Dialogs.AlertAsync(message);
            }
        }
        
        /// <summary>
        /// Follows the same pattern for an explicit set of result ids. It returns the outcome of
        /// the last update, or true for an empty list, and refreshes the open test rather than
        /// profileTestId.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> UpdateProfileTestResultsIsExcluded(List<int> profileTestResultIds, bool shouldExclude, int profileId, int profileTestId)
        {
            ShowLoading("Updating...");
            
            var successfulResponse = true;
            foreach (var profileTestResultId in profileTestResultIds)
            {
                var profileTestResult = new ProfileTestResult()
                {
                    Id = profileTestResultId, 
                    IsExcluded = shouldExclude
                };
                successfulResponse = await App.UpdateProfileTestResultIsExcluded(profileId, profileTestId, profileTestResult);
            }
            
            var message = "";
            message = shouldExclude ? "Test result successfully excluded" : "Test result successfully included";
            
            HideLoading();
            if (successfulResponse)
            {
                ShowProfileTest(CurrentOpenProfileTest.Id);
                await Dialogs.AlertAsync(message);
            }

            return successfulResponse;
        }

        /// <summary>
        /// Picks which ProfileTest holds the notes. During a baseline session it builds a new
        /// ProfileTest from App.CurrentTest; otherwise it looks up the stored test by server Id and
        /// falls back to ProfileTestClientId when no Id matches.
        /// </summary>
        protected async void EditNotes()
        {
            var isBaselineSession = App.CurrentBaselineSession != null;
            var realm = App.GetRealmInstance();
            ProfileTest selectedTest;
            if (isBaselineSession)
            {
                //Draft Test (Not yet synced)
                selectedTest = new ProfileTest(App.CurrentTest);
            }
            else
            {
                selectedTest = realm.All<ProfileTest>().Where(x => x.Id == CurrentOpenProfileTest.Id).FirstOrDefault();
                if (selectedTest == null)
                {
                    selectedTest = App.GetByClientId<ProfileTest>(ProfileTestClientId, realm);
                }
            }
            
            // The practice-test alert is also shown when no test could be found.
            if (selectedTest != null && !selectedTest.IsPractice)
            {
                var notesVMParams = new ProfileTestNotesViewModelParameters()
                {
                    ProfileId = ProfileId,
                    ProfileTestUniqueId = selectedTest.UniqueId,
                    Notes = selectedTest.Note
                };
                // Opens the notes editor modally: the bundle key selects the transition, and the
                // notes are identified by UniqueId rather than Id.
                await Navigation.Navigate<ProfileTestNotesViewModel, ProfileTestNotesViewModelParameters>(
                    notesVMParams,
                    new MvxBundle(new Dictionary<string, string>
                        {{"TransitionModeKey", "TransitionModeModalAppearAnimatedOverFullscreen"}}));
            }
            else
            {
                await Dialogs.AlertAsync("Notes unavailable on Practice Test.", "Notes Unavailable");
            }
        }
        
        protected void PreviousTest() => SwitchTest(false);
        protected void NextTest() => SwitchTest(true);
        /// <summary>
        /// Example: the filtered list holds tests A, B and C, and ProfileTestClientId is B's; next
        /// gives index 2 and shows C, previous gives 0 and shows A. From C, next yields 3, which is
        /// out of range, so nothing changes. Nothing happens either if the current ClientId is not
        /// in the list.
        /// </summary>
        protected void SwitchTest(bool getNext)
        {
            var allTests = App.ListProfileTests(ProfileId);
            // Only tests for which HasNonCovid19Test is true take part in stepping.
            var list = allTests.Where(x =>
                    x.HasNonCovid19Test())
                .ToList();

            for (var testIndex = 0; testIndex < list.Count; testIndex++)
            {
                if (list[testIndex].ClientId == ProfileTestClientId)
                {
                    var nextTestIndex = getNext ? testIndex + 1 : testIndex - 1;

                    if (nextTestIndex < 0 || nextTestIndex >= list.Count)
                        return;

                    ProfileTest nextTest = list[nextTestIndex];
                    // ProfileTestClientId is updated before ShowProfileTest so that the next
                    // switch starts from the new test; the filtered list is passed along.
                    ProfileTestClientId = nextTest.ClientId;
                    ShowProfileTest(nextTest.Id, list);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Stores the CloneToNonRealmObject copy rather than the realm-managed item, together with
        /// its ClientId and its IsEvent flag for the header colour; an unknown id leaves all three
        /// unchanged.
        /// </summary>
        public void UpdateCurrentTest(int currentTestId)
        {
            var realm = App.GetRealmInstance();
            var item = realm.All<ProfileTest>().FirstOrDefault(x => x.Id == currentTestId);
            if (item != null)
            {
                CurrentOpenProfileTest = item.CloneToNonRealmObject();
                ProfileTestClientId = item.ClientId;
                IsHeaderOrange = item.IsEvent;
            }
        }
    }
}
