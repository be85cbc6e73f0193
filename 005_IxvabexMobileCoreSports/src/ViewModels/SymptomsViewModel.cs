/*
 * Drives the symptom checklist step of a test. It builds 22 language-specific symptoms and a
 * picker scale of None plus 1 to 6, and restarts the test timer on each change. On Next it packs
 * the scored symptoms into a SymptomsContainer serialized as JSON onto the current test. When
 * nothing is scored, the user must first pick No Symptoms or Skip. The result is then saved alone,
 * offered as a choice for event tests, or carried forward to NextViewModel. Labels and dialog text
 * follow CurrentLanguageCode for Spanish and French, falling back to English.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.Services;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class SymptomsViewModel : TestViewModel
    {
        /// <summary>
        /// Severity options: key 0 with the localized "none" label, then keys 1 to 6 labelled with
        /// their digits.
        /// </summary>
        public List<KeyValuePair<object, string>> PickerSymptoms;
        public string Title
        {
            get
            {
                // Only exact "ES" or "FR" codes switch language; any other code, or a null App,
                // gives the English text, and the labels below follow the same rule.
                if (App?.CurrentLanguageCode == "ES")
                    return "Síntomas";

                if (App?.CurrentLanguageCode == "FR")
                    return "Symptôme";

                return "Symptoms";
            }
        }
        public string MildText
        {
            get
            {
                if (App?.CurrentLanguageCode == "ES")
                    return "Leve";

                if (App?.CurrentLanguageCode == "FR")
                    return "Léger";

                return "Mild";
            }
        }
        public string ModerateText
        {
            get
            {
                if (App?.CurrentLanguageCode == "ES")
                    return "Moderado";

                if (App?.CurrentLanguageCode == "FR")
                    return "Modéré";

                return "Moderate";
            }
        }
        public string SevereText
        {
            get
            {
                if (App?.CurrentLanguageCode == "ES")
                    return "Grave";

                if (App?.CurrentLanguageCode == "FR")
                    return "Grave";

                return "Severe";
            }
        }
        public string NextButtonLabel
        {
            get
            {
                if (App?.CurrentLanguageCode == "ES")
                    return "Siguiente";

                if (App?.CurrentLanguageCode == "FR")
                    return "Suivant";

                return "Next";
            }
        }
        public string CancelButtonLabel
        {
            get
            {
                if (App?.CurrentLanguageCode == "ES")
                    return "Cancelar";

                if (App?.CurrentLanguageCode == "FR")
                    return "Annuler";

                return "Cancel";
            }
        }

        public IMvxAsyncCommand DismissCommand { get; }
        public IMvxCommand SymptomsChangedCommand { get; }
        public IMvxAsyncCommand NextCommand { get; }
        /// <summary>
        /// Replaced in the constructor by 22 symptoms built with the numbers 1 to 22 and the
        /// current language code.
        /// </summary>
        public List<Symptom> Symptoms { get; set; } = new List<Symptom>();

        public SportsAppService SportsApp => (SportsAppService)App;

        /// <summary>
        /// The constructor reads App.CurrentLanguageCode without null checks, so App must already
        /// be available when this view model is created.
        /// </summary>
        public SymptomsViewModel() : base(Tests.Symptoms, 0)
        {
            IsDisplayedPortrait = true;

            DismissCommand = new MvxAsyncCommand(() => ShowEndTestPopup());
            SymptomsChangedCommand = new MvxCommand(() => SymptomsChanged());
            NextCommand = new MvxAsyncCommand(() => Next());

            Symptoms = new List<Symptom>
            {
                new Symptom(1, App.CurrentLanguageCode),
                new Symptom(2, App.CurrentLanguageCode),
                new Symptom(3, App.CurrentLanguageCode),
                new Symptom(4, App.CurrentLanguageCode),
                new Symptom(5, App.CurrentLanguageCode),
                new Symptom(6, App.CurrentLanguageCode),
                new Symptom(7, App.CurrentLanguageCode),
                new Symptom(8, App.CurrentLanguageCode),
                new Symptom(9, App.CurrentLanguageCode),
                new Symptom(10, App.CurrentLanguageCode),
                new Symptom(11, App.CurrentLanguageCode),
                new Symptom(12, App.CurrentLanguageCode),
                new Symptom(13, App.CurrentLanguageCode),
                new Symptom(14, App.CurrentLanguageCode),
                new Symptom(15, App.CurrentLanguageCode),
                new Symptom(16, App.CurrentLanguageCode),
                new Symptom(17, App.CurrentLanguageCode),
                new Symptom(18, App.CurrentLanguageCode),
                new Symptom(19, App.CurrentLanguageCode),
                new Symptom(20, App.CurrentLanguageCode),
                new Symptom(21, App.CurrentLanguageCode),
                new Symptom(22, App.CurrentLanguageCode),
            };

            // Only the zero option's label is localized; the numbered options 1 to 6 are appended
            // afterwards for every language.
            if (App.CurrentLanguageCode == "ES")
            {
                PickerSymptoms = new List<KeyValuePair<object, string>>
                {
                    new KeyValuePair<object, string>(0, "Ninguno")
                };
            }
            else if (App.CurrentLanguageCode == "FR")
            {
                PickerSymptoms = new List<KeyValuePair<object, string>>
                {
                    new KeyValuePair<object, string>(0, "Aucun")
                };
            }
            else
            {
                PickerSymptoms = new List<KeyValuePair<object, string>>
                {
                    new KeyValuePair<object, string>(0, "None")
                };
            }

            PickerSymptoms.AddRange(new[]
            {
                new KeyValuePair<object, string>(1, "1"),
                new KeyValuePair<object, string>(2, "2"),
                new KeyValuePair<object, string>(3, "3"),
                new KeyValuePair<object, string>(4, "4"),
                new KeyValuePair<object, string>(5, "5"),
                new KeyValuePair<object, string>(6, "6"),
            });
        }

        /// <summary>
        /// Each symptom edit restarts the test timer and raises a change notification for the Next
        /// label.
        /// </summary>
        private void SymptomsChanged()
        {
            ResetTestTimer();
            RaisePropertyChanged(() => NextButtonLabel);
        }

        private async Task Next()
        {
            // TestClosing runs first, before the empty-score prompt below can return early.
            TestClosing();

            var currentTest = App.GetCurrentTest();

            // Only symptoms with a positive score are kept; Score and Total are summed from this
            // list further down.
            var symptoms = new SymptomsContainer
            {
                Symptoms = Symptoms.Where(i => i.Score > 0).ToList(),
                Skipped = false,
                LanguageCode = App.CurrentLanguageCode
            };

            // With nothing scored, the answer is compared against the localized button text. No
            // Symptoms gives a zero score and an empty list, Skip sets Skipped, and the cancel
            // button or any other answer returns without saving.
            if (!Symptoms.Any() || Symptoms.All(i => i.Score <= 0))
            {
                var buttons = new[] { "No Symptoms", "Skip Symptoms" };
                var title = "Please choose No Symptoms or Skip Symptoms.";
                var cancelTitle = "Cancel";

                if (App.CurrentLanguageCode == "ES")
                {
                    buttons = new[] { "Sin síntomas", "Saltar síntomas" };
                    title = "Por favor, elija Sin síntomas o Saltar síntomas.";
                    cancelTitle = "Cancelar";
                }
                else if (App.CurrentLanguageCode == "FR")
                {
                    buttons = new[] { "Aucun symptôme", "Sauter les symptômes" };
                    title = "Veuillez choisir Aucun symptôme ou Sauter les symptômes.";
                    cancelTitle = "Annuler";
                }

                var result = await Dialogs.ActionSheetAsync(title, cancelTitle, null, CancellationToken.None, buttons);

                if (result == buttons[0])
                {
                    symptoms.Score = 0;
                    symptoms.Symptoms = new List<Symptom>();
                    symptoms.Total = 0;
                }
                else if (result == buttons[1])
                {
                    symptoms.Skipped = true;
                }
                else
                {
                    return;
                }
            }

            // Score sums the kept symptoms' scores and Total counts them; for example, scores 2, 0
            // and 5 keep two symptoms, giving Score 7 and Total 2. After No Symptoms or Skip the
            // list is empty, so neither value changes here.
            foreach (var s in symptoms.Symptoms)
            {
                symptoms.Score += s.Score;
                symptoms.Total += 1;
            }

            currentTest.Symptoms = JsonConvert.SerializeObject(symptoms);
            // The blueprint is marked complete in every case, but it gets its own copy of the JSON
            // only when at least one symptom was scored.
            if (TestBlueprint != null)
            {
                TestBlueprint.IsSymptomsComplete = true;
                if (symptoms.Total > 0)
                {
                    TestBlueprint.SymptomsOnlyData = JsonConvert.SerializeObject(symptoms);
                }
            }

            // With no next view model, the symptoms are saved at once without awaiting. Event
            // tests get a choice between continuing and saving only, and cancelling that sheet
            // does nothing further. Any other test goes straight on to the next view model.
            if (NextViewModel == null)
            {
                _ = SaveSymptomsOnly(currentTest);
            }
            else if (currentTest.IsEvent)
            {
                var title = "What would you like to do?";
                var buttons = new[] { "Proceed to Tests", "Save Symptoms Only", "Cancel" };

                if (App.CurrentLanguageCode == "ES")
                {
                    title = "¿Qué te gustaría hacer?";
                    buttons = new[] { "Ir a las pruebas", "Guardar solo los síntomas", "Cancelar" };
                }
                else if (App.CurrentLanguageCode == "FR")
                {
                    title = "Que voulez-vous faire?";
                    buttons = new[] { "Passer aux tests", "Enregistrer les symptômes uniquement", "Annuler" };
                }

                // ActionSheet is not awaited, so Next returns while the sheet is still open, and
                // the chosen action runs later.
                Dialogs.ActionSheet(new ActionSheetConfig()
                .SetTitle(title)
                .Add(buttons[0], () => ProceedToTests())
                .Add(buttons[1], async () => await SaveSymptomsOnly(currentTest))
                .SetCancel(buttons[2]));
            }
            else
            {
                ProceedToTests();
            }
        }

        private async Task SaveSymptomsOnly(TestDataModel currentTest)
        {
            await ActuallySaveTheTestData(currentTest);
        }

        /// <summary>
        /// Navigates to NextViewModel and passes an animated-appear transition hint in the bundle.
        /// </summary>
        private async void ProceedToTests()
        {
            await Navigation.Navigate(NextViewModel, new MvxBundle(new Dictionary<string, string>
            {
                { "TransitionModeKey", "TransitionModeAppearAnimated" },
            }));
        }

        protected override async Task ShowTestCancelledPopup()
        {

        }
    }
}
