/*
 * Presents an organization survey as one test trial: the survey entity is turned into JSON for
 * display, and each item's chosen answers are packed into the trial data when the user moves on.
 * The constructor fixes the starting test state from the instruction flags and marks the trial as
 * symptoms-only when no survey is given. Each time the view appears, UpdateJson rebuilds
 * CompletedJson and Json from the survey. Next then reads CompletedJson back, keeps only ids and
 * answers, stores that in TrialData.Data and completes the test, so it depends on UpdateJson
 * having run first.
 */
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.WebViews;
using Ixvabex.Common.Libraries.Utils;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.ViewModels
{
    public class OrganizationSurveyViewModel : TestViewModel
    {

        //Question Answering
        public IList<OrganizationSurveyItem> SurveyItems { get; set; } = new List<OrganizationSurveyItem>();
        public bool IsSymptoms { get; set; }
        public OrganizationSurvey OrganizationSurvey { get; set; }

        /// <summary>
        /// Holds the survey JSON built by UpdateJson; Next reads it back to collect answers. It
        /// stays null when there is no survey, and Next then stores empty trial data.
        /// </summary>
        public string CompletedJson { get; set; }

        public string Title { get; set; }
        public string InstructionsTitle { get; set; }

        /// <summary>
        /// Always returns the same text, though SymptomsChanged still raises a change notification
        /// for it.
        /// </summary>
        public string NextButtonLabel => "Skip";

        public List<KeyValuePair<dynamic, string>> PickerSurveyItems { get; set; }


        #region Commands
        public MvvmCross.Commands.IMvxAsyncCommand DismissCommand { get; }
        public MvvmCross.Commands.IMvxCommand SymptomsChangedCommand { get; }
        public MvvmCross.Commands.IMvxCommand NextCommand { get; }

        #endregion
        /// <summary>
        /// Beeps and the metronome are turned off because a survey has no timed movement. With
        /// showInstructions the test waits on the instructions screen and does not auto-start;
        /// otherwise it starts at once.
        /// </summary>
        public OrganizationSurveyViewModel(Tests testType, OrganizationSurvey organizationSurvey, int regulationMeasureId, string instructionsTitle, bool showInstructions = false, bool hasMeasureInstructions = false) : base(testType, regulationMeasureId)
        {
            DismissCommand = new MvvmCross.Commands.MvxAsyncCommand(() => ShowEndTestPopup());
            SymptomsChangedCommand = new MvvmCross.Commands.MvxCommand(SymptomsChanged);
            NextCommand = new MvvmCross.Commands.MvxAsyncCommand(Next);

            IsDisplayedPortrait = true;
            InstructionsTitle = instructionsTitle;

            HasVueInstructions = showInstructions;
            HasMeasureInstructions = hasMeasureInstructions;

            NumberOfBeeps = 0;
            ShouldPlayMetronome = false;

            //we force the first trial (symptoms) to always show the measure specific
            //instructions
            if (testType == Tests.OrganizationSurvey1)
            {
                HasMeasureInstructions = true;
            }

            if (HasVueInstructions)
            {
                TestState = TestStateEnum.ShowInstructions;
                ShouldAutoStartTrial = false;
            }
            else
            {
                TestState = TestStateEnum.TestStarted;
            }

            // A null survey means the symptoms variant: IsSymptoms is set, and OrganizationSurvey
            // and Title stay unset, so UpdateJson later does nothing.
            IsSymptoms = organizationSurvey == null;

            if (organizationSurvey != null)
            {
                OrganizationSurvey = organizationSurvey;
                Title = organizationSurvey.Name;
            }
        }

        /// <summary>
        /// Beeps are reset again after the base call, and the JSON is rebuilt on every appearance,
        /// so CompletedJson always matches the current survey when Next runs.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            NumberOfBeeps = 0;

            UpdateJson();
        }

        /// <summary>
        /// Copies the survey into web DTOs and serializes them with default Newtonsoft settings.
        /// Deleted items are dropped and the rest are sorted by Position; each item starts with an
        /// empty SelectedAnswerIds list. The result goes both to CompletedJson, read by Next, and
        /// to the base Json property.
        /// </summary>
        private void UpdateJson()
        {
            if (OrganizationSurvey != null)
            {
                var webOrganizationSurvey = new WebOrganizationSurvey
                {
                    Name = OrganizationSurvey.Name,
                    Description = OrganizationSurvey.Description,
                    OrganizationSurveyId = OrganizationSurvey.OrganizationSurveyId
                };

                List<WebOrganizationSurveyItem> webOrganizationSurveyItems = new List<WebOrganizationSurveyItem>();


                var tempItems = OrganizationSurvey.Items.Where(x => !x.IsDeleted).ToList();

                //if its the COVID survey and the facility does not want the contact question, strip it out
                //questions 34 & 35
                if (OrganizationSurvey.Id == 6 && !App.GetCurrentOrganization().EnableCovidContactQuestions)
                {
                    tempItems = tempItems.Where(x => x.Id != 34 && x.Id != 35).ToList();
                }

                // Items are ordered here, but answers are copied in their stored order with
                // Position passed along. Example: kept items with positions 3, 1, 2 are emitted as
                // 1, 2, 3.
                foreach (var item in tempItems.OrderBy(x => x.Position))
                {
                    // Reading .Value means every kept item must have OrganizationSurveyId and
                    // Position set, or an InvalidOperationException is thrown.
                    var webItem = new WebOrganizationSurveyItem
                    {
                        OrganizationSurveyItemId = item.OrganizationSurveyItemId,
                        OrganizationSurveyId = item.OrganizationSurveyId.Value,
                        Text = item.Text,
                        Description = item.Description,
                        Position = item.Position.Value,
                        OrganizationSurveyItemTypeId = item.OrganizationSurveyItemTypeId,
                        SelectedAnswerIds = new List<int>()
                    };

                    var webOrganizationSurveyItemAnswers = new List<WebOrganizationSurveyItemAnswer>();


                    // Answers are not checked for IsDeleted the way items are, so every answer of
                    // a kept item is copied.
                    foreach (var answer in item.Items)
                    {
                        var webOrganizationSurveyItemAnswer = new WebOrganizationSurveyItemAnswer
                        {
                            OrganizationSurveyItemAnswerId = answer.OrganizationSurveyItemAnswerId,
                            Text = answer.Text,
                            Description = answer.Description,
                            Position = answer.Position,
                            OrganizationSurveyItemId = answer.OrganizationSurveyItemId
                        };

                        webOrganizationSurveyItemAnswers.Add(webOrganizationSurveyItemAnswer);
                    }

                    webItem.Items = webOrganizationSurveyItemAnswers;

                    webOrganizationSurveyItems.Add(webItem);
                }

                webOrganizationSurvey.Items = webOrganizationSurveyItems;

                var surveyJson = Newtonsoft.Json.JsonConvert.SerializeObject(webOrganizationSurvey);

                CompletedJson = surveyJson;
                Json = surveyJson;
            }

        }

        /// <summary>
        /// Notifies the view to re-read the item list and the button label after a symptom
        /// selection changes.
        /// </summary>
        private void SymptomsChanged()
        {
            RaisePropertyChanged(() => SurveyItems);
            RaisePropertyChanged(() => NextButtonLabel);
        }

        public async Task GoToCdcWebsite()
        {
            await Browser.OpenAsync("https://www.cdc.gov/coronavirus/2019-ncov/symptoms-testing/symptoms.html", BrowserLaunchMode.SystemPreferred);
        }

        /// <summary>
        /// Turns the survey JSON into a compact answers record and finishes the test, passing false
        /// to CompleteTest in both branches.
        /// </summary>
        private async Task Next()
        {
            NumberOfBeeps = 0;
            ShouldPlayMetronome = false;

            if (string.IsNullOrEmpty(CompletedJson))
            {
                TrialData.Data = "";
                await CompleteTest(false);
            }
            else
            {
                // The JSON is parsed again so that only ids, SelectedAnswerIds and FreeFormAnswer
                // are kept, not texts or descriptions. Example: survey 9 with items 10 and 11
                // becomes an object with OrganizationSurveyId 9 and an Answers list of two
                // entries, one per item, in the same order.
                var survey = Newtonsoft.Json.JsonConvert.DeserializeObject<WebOrganizationSurvey>(CompletedJson);
                var jsonObjectToStore = new { OrganizationSurveyId = survey.OrganizationSurveyId, Answers = new List<object>() };
                foreach(var item in survey.Items)
                {
                    jsonObjectToStore.Answers.Add(new { OrganizationSurveyItemId = item.OrganizationSurveyItemId, SelectedAnswerIds = item.SelectedAnswerIds, FreeFormAnswer = item.FreeFormAnswer });
                }

                // Serialized with the shared PascalCaseSerializer settings rather than the
                // defaults used in UpdateJson.
                var surveyJson = Newtonsoft.Json.JsonConvert.SerializeObject(jsonObjectToStore, Utilities.PascalCaseSerializer);

                TrialData.Data = surveyJson;

                await CompleteTest(false);
            }
        }

        private async void ProceedToTests()
        {
            await Navigation.Navigate(NextViewModel, new MvvmCross.ViewModels.MvxBundle(new Dictionary<string, string>() { { "TransitionModeKey", "TransitionModeAppearAnimated" } }));
        }

        /// <summary>
        /// Pausing and resuming the app do nothing for this trial, since there is no timing to stop
        /// or restart.
        /// </summary>
        protected override async void AppPausedCallback()
        {
            await Task.CompletedTask;
        }
        protected override async void AppResumedCallback()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Overrides the base behaviour with a task that is already complete, so this view model
        /// shows no cancellation popup.
        /// </summary>
        protected override async Task ShowTestCancelledPopup()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Creates twenty-two Symptom objects with ids 1 to 22, each paired with seven answer
        /// options: id 0 with the text "None", then ids 1 to 6 whose texts are the same numbers.
        /// </summary>
        private static List<OrganizationSurveyItem> GetSymptomsSurveyItems()
        {
            var symptoms = new List<Symptom>(){ new Symptom(1), new Symptom(2), new Symptom(3), new Symptom(4), new Symptom(5), new Symptom(6), new Symptom(7), new Symptom(8),
                new Symptom(9), new Symptom(10), new Symptom(11), new Symptom(12), new Symptom(13), new Symptom(14), new Symptom(15), new Symptom(16), new Symptom(17), new Symptom(18),
                new Symptom(19), new Symptom(20), new Symptom(21), new Symptom(22)};


            List<OrganizationSurveyItem> surveyItems = new List<OrganizationSurveyItem>();
            foreach (var symptom in symptoms)
            {
                var answers = new List<OrganizationSurveyItemAnswer>()
               {
                   new OrganizationSurveyItemAnswer() { OrganizationSurveyItemAnswerId = 0, Text = "None" },
                   new OrganizationSurveyItemAnswer() { OrganizationSurveyItemAnswerId = 1, Text = "1" },
                   new OrganizationSurveyItemAnswer() { OrganizationSurveyItemAnswerId = 2, Text = "2" },
                   new OrganizationSurveyItemAnswer() { OrganizationSurveyItemAnswerId = 3, Text = "3" },
                   new OrganizationSurveyItemAnswer() { OrganizationSurveyItemAnswerId = 4, Text = "4" },
                   new OrganizationSurveyItemAnswer() { OrganizationSurveyItemAnswerId = 5, Text = "5" },
                   new OrganizationSurveyItemAnswer() { OrganizationSurveyItemAnswerId = 6, Text = "6" },

               };
            };

            return surveyItems;
        }
    }
}
