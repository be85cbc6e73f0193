/*
 * Turns protocol measures into the ordered chain of test screens a profile works through, and
 * builds the session plan those screens come from. BuildTestBlueprint reads measures from the
 * Realm database into a profile blueprint. That blueprint holds measure repeaters, their practice
 * and scored passes, and one test-result blueprint per test. CreateViewModelsForMeasure and
 * CreateViewModelsForTestType expand each test into one or more view models.
 * PopulateNextViewModels then links them through NextViewModel and numbers them. Building
 * blueprints also advances App.CurrentCuedStroopSetNumber, so blueprint building order decides
 * which Cued Stroop set each pass gets.
 */
#region Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Common.Libraries.Extensions;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Extensions;
using Ixvabex.Mobile.Core.Managers;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Utils;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Base;
using MvvmCross;

#endregion

namespace Ixvabex.Mobile.Core.Services
{
	public abstract class ProtocolService
	{
		#region Fields

		/// <summary>
		/// Services resolved once in the constructor and shared by all derived protocol services;
		/// App supplies the Realm context, the current baseline session and the rotating Cued
		/// Stroop set number.
		/// </summary>
		protected readonly AppService App;
		protected readonly NavigationWrapper Navigation;
		protected readonly IDeviceManager DeviceManager;
		protected IAppEnvironment AppEnvironment { get; }

		public abstract List<TestViewModel> MeasuresToViewModels(IEnumerable<RegulationMeasure> measures, bool includeInspectionTimePractice = false, bool symptomsEnabled = true, int cuedStroopSetNumber = 1);

		public abstract void BeginTestingProcess(Profile profile, IUserDialogs dialogs);

		public abstract List<TestViewModel> GetRefreshedTestViewModels();

		/// <summary>
		/// Derived services supply the page added wherever CreateViewModelsForTestType meets a test
		/// id for which IsNotTest holds.
		/// </summary>
		protected abstract TestViewModel GetSymptomsViewModel();


		#endregion

		#region Constructor

		/// <summary>
		/// Resolution uses the MvvmCross IoC container, so all four services must be registered
		/// before any protocol service is constructed, or Resolve fails here.
		/// </summary>
		protected ProtocolService()
		{
			App = Mvx.IoCProvider.Resolve<AppService>();
			Navigation = Mvx.IoCProvider.Resolve<NavigationWrapper>();
			DeviceManager = Mvx.IoCProvider.Resolve<IDeviceManager>();
			AppEnvironment = Mvx.IoCProvider.Resolve<IAppEnvironment>();
		}

		#endregion

		#region Methods/Functions

		#region Populating testViewModels

		/// <summary>
		/// Flattens every measure's tests into test enum values; Distinct keeps the first
		/// occurrence of each, so order follows the measures and then their tests.
		/// </summary>
		public List<Common.Libraries.Enums.Tests> MeasuresToTestTypes(IEnumerable<RegulationMeasure> measures)
		{
			var measureTests = new List<RegulationMeasureTest>();
			foreach (var measure in measures)
			{
				measureTests.AddRange(measure.Tests);
			}

			var testTypes = measureTests.Select(x => (Common.Libraries.Enums.Tests)x.TestId);

			var testTypesList = testTypes.Distinct().ToList();

			return testTypesList;
		}

		/// <summary>
		/// Builds the full screen chain for one measure blueprint; the optional prologue screens
		/// come first and are not passed through PopulateNextViewModels, so they get no test
		/// number.
		/// </summary>
		public List<BaseChainableViewModel> MeasureCollectionToViewModels(IMeasureBlueprint collection, bool isFirstEverTest = false)
		{
			var viewModels = new List<BaseChainableViewModel>();

			//We only show calibration and test Instructions for the first test only if the profile hasn't tested before
			var protocolViewModels = PopulateProtocolTestViewModels(collection);
			if (isFirstEverTest)
			{

				// Looks across the whole profile blueprint, not just this measure, so any
				// functional test anywhere makes the first-ever run start with hardware
				// calibration.
				var testIds = collection.ProfileTestBlueprint.GetMeasures().SelectMany(x => x.GetTestResults()).Select(x => x.TestType.TestId).ToList();
				if (testIds.Any(x => ((Tests)x).IsFunctionalTest()))
				{
					// Chain order is instructions, then calibration, then the first protocol
					// screen; each constructor receives the screen that follows it.
					var calibration = new HardwareCalibrationViewModel(protocolViewModels.FirstOrDefault());
					var testInstructions = new TestInstructionsViewModel(calibration, "TransitionModeAppear");
					viewModels.Add(testInstructions);
					viewModels.Add(calibration);
				}
				else
				{
					var testInstructions = new TestInstructionsViewModel(protocolViewModels.FirstOrDefault(), "TransitionModeAppear");
					viewModels.Add(testInstructions);
				}
			}

			viewModels.AddRange(PopulateNextViewModels(protocolViewModels));
			return viewModels;
		}

		/// <summary>
		/// Wraps the blueprint overload of CreateViewModelsForMeasure, starting from the first test
		/// because startWithTest is left null.
		/// </summary>
		protected List<TestViewModel> PopulateProtocolTestViewModels(IMeasureBlueprint measureHolder)
		{
			var viewModels = new List<TestViewModel>();

			viewModels.AddRange(CreateViewModelsForMeasure(measureHolder));

			return viewModels;
		}

		protected List<TestViewModel> PopulateProtocolTestViewModels(IEnumerable<RegulationMeasure> measures, bool includeInspectionTimePractice, int cuedStroopSetNumber)
		{
			var viewModels = new List<TestViewModel>();

			foreach (var measure in measures)
			{
				viewModels.AddRange(CreateViewModelsForMeasure(measure, includeInspectionTimePractice, cuedStroopSetNumber));
			}

			return viewModels;
		}

		/// <summary>
		/// Instructions are only flagged for the first deduplicated test, and only when that test
		/// is a balance or VOMS test; every later test gets false.
		/// </summary>
		protected List<TestViewModel> CreateViewModelsForMeasure(RegulationMeasure measure, bool includeInspectionTimePractice, int cuedStroopSetNumber)
		{
			var viewModels = new List<TestViewModel>();

			var descriptiveTests = RemoveMeasureTestDuplicates(measure.Tests);

			var hasMeasureInstructions = false;
			if (descriptiveTests.FirstOrDefault() != null)
			{
				hasMeasureInstructions = ((Tests)descriptiveTests.FirstOrDefault().TestId).IsBalance()
				                         || ((Tests)descriptiveTests.FirstOrDefault().TestId).IsVOMS();
			}

			foreach (var measureTest in descriptiveTests)
			{
				// The comparison is by reference against the first list entry, so once the first
				// iteration passes, the flag is cleared for the rest of the loop.
				if (descriptiveTests.First() != measureTest || !hasMeasureInstructions) //if we were originally planning on showing instructions, but this isn't first
				{
					hasMeasureInstructions = false;
				}

				viewModels.AddRange(CreateViewModelsForTestType(measureTest, measure, includeInspectionTimePractice, cuedStroopSetNumber, false, hasMeasureInstructions));
			}

			return viewModels;
		}

		/// <summary>
		/// With startWithTest set, generation begins at that test's index, so earlier tests in the
		/// measure are skipped and the starting test counts as first for the instruction flag.
		/// </summary>
		protected List<TestViewModel> CreateViewModelsForMeasure(IMeasureBlueprint measureBlueprint, ITestResultBlueprint startWithTest = null)
		{
			var viewModels = new List<TestViewModel>();

			var measureTests = measureBlueprint.GetTestResults().ToList();

			var measureTestIdx = 0;
			if (startWithTest != null)
				measureTestIdx = measureTests.IndexOf(startWithTest);


			var hasMeasureInstructions = false;
			if (measureTests.FirstOrDefault() != null)
			{
				//if the test order is a repeater but isn't the first time doing the sequence, no instructions
				if (!(measureBlueprint is ExpSessionMeasureBlueprint expMeasureBlueprint && expMeasureBlueprint.MeasureRepeatNumber != 1))
				{
					// Repeat number 1 is the practice pass when one exists, so measure
					// instructions appear once per repeater, not on every scored repetition.
					hasMeasureInstructions = ((Tests)measureTests[measureTestIdx].TestType.TestId).IsBalance()
					                         || ((Tests)measureTests[measureTestIdx].TestType.TestId).IsVOMS();
				}
			}

			for (var i = measureTestIdx; i < measureTests.Count; i++)
			{
				var testBlueprint = measureTests[i];
				if (i != measureTestIdx || !hasMeasureInstructions) //if we were originally planning on showing instructions, but this isn't first
				{
					hasMeasureInstructions = false;
				}


				// A Cued Stroop set stored on the blueprint wins over the app's current set, so
				// rebuilt screens reuse the set assigned when the blueprint was built.
				var generatedModels = CreateViewModelsForTestType(
					testBlueprint.TestType,
					measureBlueprint.MeasureEntity,
					testBlueprint.IncludePracticeDemo,
					testBlueprint.CuedStroopSetNumber ?? App.CurrentCuedStroopSetNumber,
					(measureBlueprint as ExpSessionMeasureBlueprint)?.IsPracticeSequence ?? false,
					hasMeasureInstructions);

				// Each generated screen is tagged with its source blueprint;
				// GetRefreshedTestViewModels needs this link to restart from a given test.
				viewModels.AddRange(generatedModels.Select(x =>
				{
					x.TestBlueprint = testBlueprint;
					return x;
				}));
			}

			return viewModels;
		}

		/// <summary>
		/// Maps one test to its screens; a single test may expand into several trial screens, and
		/// branch order matters because the first matching test check wins.
		/// </summary>
		protected List<TestViewModel> CreateViewModelsForTestType(RegulationMeasureTest measureTest, RegulationMeasure measure,
			bool includeInspectionTimePractice, int cuedStroopSetNumber, bool isExpeditedPractice, bool hasMeasureInstructions)
		{
			var viewModels = new List<TestViewModel>();
			var test = (Tests)measureTest.TestId;

			#region Tests with more than one viewmodel associated with them

			if (test.IsReaction())
			{
				var count = 0;
				if (viewModels.Any(x => x.Test == test))
					return viewModels;

				// Reaction tests always produce five trials; the second constructor argument is
				// false for the first trial only (count 1) and true for trials 2 to 5.
				for (var j = 0; j < 5; j++)
				{
					count++;
					if(test == Tests.ReactionTimeV2)
						viewModels.Add(new ReactionTestViewModel_New((Tests)measureTest.TestId, count > 1, measure.RegulationMeasureId, false, false));
					else
						viewModels.Add(new ReactionTestViewModel((Tests)measureTest.TestId, count > 1, measure.RegulationMeasureId, false, false));
				}
			}
			else if (test.IsCuedStroopMovement())
			{
				var count = 0;
				// One screen per generated trial, so the trial count comes from the generated set
				// rather than a fixed number.
				var cuedStroopTestData = CuedStroopTestGenerator.GenerateCuedStroopSet(cuedStroopSetNumber);
				for (var j = 0; j < cuedStroopTestData.Count; j++)
				{
					count++;
					viewModels.Add(new CuedStroopTestViewModel((Tests)measureTest.TestId, count > 1, cuedStroopTestData[j], measure.RegulationMeasureId, cuedStroopSetNumber));
				}
			}
			else if (test.IsCuedStroopTouch())
			{
				// Set numbers above 3 are clamped to 4; an expedited practice pass uses the
				// practice set and reports set number 5 instead.
				if(cuedStroopSetNumber>3)
					cuedStroopSetNumber = 4;

				var cuedStroopTestData = isExpeditedPractice ? CuedStroopTestGenerator.GenerateTouchCuedStroopPracticeSet() : CuedStroopTestGenerator.GenerateTouchCuedStroopSet(cuedStroopSetNumber);
				var setNumberToUse = isExpeditedPractice ? 5 : cuedStroopSetNumber;
				viewModels.Add(new CuedStroopTouchTestViewModel((Tests)measureTest.TestId, cuedStroopTestData, measure.RegulationMeasureId, setNumberToUse));
			}
			else if (test.IsImpulseControl())
			{
				var count = 0;
				if (viewModels.Any(x => x.Test == test))
					return viewModels;

				// Impulse-control trials are eight screens, three passing false and five true,
				// shuffled so their order varies per build.
				var impulseOrderList = new List<bool>() { false, false, false, true, true, true, true, true };
				impulseOrderList.Shuffle();
				foreach (var i in impulseOrderList)
				{
					count++;
					if (test == Tests.ImpulseControlV2)
						viewModels.Add(new ReactionTestViewModel_New((Tests)measureTest.TestId, count > 1, measure.RegulationMeasureId, false, i));
					else
						viewModels.Add(new ReactionTestViewModel((Tests)measureTest.TestId, count > 1, measure.RegulationMeasureId, false, i));
				}
			}
			else if (test == Tests.ShapeDisplayV1)
			{
				var count = 0;
				viewModels.Add(new ReactionTestViewModel((Tests)measureTest.TestId, count > 1, measure.RegulationMeasureId, isExpeditedPractice, false));
			}

			#endregion

			#region Tests with one viewmodel associated with them

			else if (test == Tests.InspectionTest)
			{
				viewModels.Add(new InspectionTimeTestViewModel((Tests)measureTest.TestId, false, measure.RegulationMeasureId, isExpeditedPractice));
			}
			else if (test.IsOrganizationSurvey())
			{
				OrganizationSurvey survey;
				// Surveys come from the current baseline session when it is loaded, otherwise from
				// the Realm database; First requires a match and OrganizationSurveyId must have a
				// value.
				if (App.CurrentBaselineSession?.OrganizationSurveys != null)
				{
					survey = App.CurrentBaselineSession.OrganizationSurveys.First(x => x.OrganizationSurveyId == measureTest.OrganizationSurveyId.Value);
				}
				else
				{
					var context = App.GetRealmInstance();
					//this comes up when viewing historical results and attempting to rebuild the tests as well as in the export methods
					survey = context.All<OrganizationSurvey>().First(x => x.OrganizationSurveyId == measureTest.OrganizationSurveyId.Value);
				}
				viewModels.Add(new OrganizationSurveyViewModel((Tests)measureTest.TestId, survey, measure.RegulationMeasureId, measure.Name, false, false));
			}
			else if (test.IsVOMS())
			{
				OrganizationSurvey survey;
				OrganizationSurvey noSymptomSurvey;
				if (App.CurrentBaselineSession?.OrganizationSurveys != null)
				{
					// Survey ids 12 and 13 are fixed here; both must exist in whichever source is
					// used.
					survey = App.CurrentBaselineSession.OrganizationSurveys.First(x => x.OrganizationSurveyId == 12);
					noSymptomSurvey = App.CurrentBaselineSession.OrganizationSurveys.First(x => x.OrganizationSurveyId == 13);
				}
				else
				{
					var context = App.GetRealmInstance();
					//this comes up when viewing historical results and attempting to rebuild the tests as well as in the export methods
					survey = context.All<OrganizationSurvey>().First(x => x.OrganizationSurveyId == 12);
					noSymptomSurvey = context.All<OrganizationSurvey>().First(x => x.OrganizationSurveyId == 13);
				}

				// VOMSHorizontal yields four screens: three with noSymptomSurvey and the fifth
				// argument true, then one with survey and false; other VOMS tests yield one screen
				// that carries the instruction flag.
				if (test == Tests.VOMSHorizontal)
				{
					viewModels.Add(new OrganizationSurveyViewModel((Tests)measureTest.TestId, noSymptomSurvey, measure.RegulationMeasureId, measure.Name, true, false));
					viewModels.Add(new OrganizationSurveyViewModel((Tests)measureTest.TestId, noSymptomSurvey, measure.RegulationMeasureId, measure.Name, true, false));
					viewModels.Add(new OrganizationSurveyViewModel((Tests)measureTest.TestId, noSymptomSurvey, measure.RegulationMeasureId, measure.Name, true, false));
					viewModels.Add(new OrganizationSurveyViewModel((Tests)measureTest.TestId, survey, measure.RegulationMeasureId, measure.Name, false, false));
				}
				else
				{
					viewModels.Add(new OrganizationSurveyViewModel((Tests)measureTest.TestId, survey, measure.RegulationMeasureId, measure.Name, true, hasMeasureInstructions));
				}
			}
			else if (test.IsMemory())
			{
				viewModels.Add(new MemoryTestViewModel(test, measure.RegulationMeasureId)
				{
					ShouldPlayCompletionSound = false,
					WorkingMemoryMax = isExpeditedPractice ? 3 : (test == Tests.MotorMemory) ? 12 : 20
				});
			}
			else if (test.IsMultipleObjectTracking())
			{
				viewModels.Add(new MultipleObjectTrackingTestViewModel(test, measure.RegulationMeasureId, 1));
			}
			else if (test.IsNeuromotor())
			{
				viewModels.Add(new NeuromotorTestViewModel(test, measure.RegulationMeasureId));
			}
			else if (test.IsNumberCounting())
			{
				// Backward and skip-by-3 are matched explicitly; any other number-counting test
				// falls back to Forward.
				var type = test == Tests.BackwardNumberCounting ? NumberCountingType.Backward :
					(test == Tests.SkipCountingBy3s ? NumberCountingType.SkipCountBy3 : NumberCountingType.Forward);
				viewModels.Add(new NumberCountingTestViewModel(test, measure.RegulationMeasureId, type));
			}
			else if (test.IsCobaltArmsExtended())
			{
				viewModels.Add(new CobaltArmsExtendedTestViewModel(test, measure.RegulationMeasureId));
			}
			else if (test.IsCobaltHeadRotation())
			{
				viewModels.Add(new CobaltHeadRotationTestViewModel(test, measure.RegulationMeasureId));
			}
			else if (test == Tests.FunctionalSitToStandV1)
			{
				viewModels.Add(new SitToStandTestViewModel(test, measure.RegulationMeasureId));
			}
			else if (test.IsFunctionalSquat() || test == Tests.FunctionalHopsV1 || test == Tests.BalanceBeamV1)
			{
				viewModels.Add(new FunctionalSquatTestViewModel(test, measure.RegulationMeasureId));
			}
			else if (test.IsNotTest())
			{
				viewModels.Add(GetSymptomsViewModel());
			}
			else
			{
				// Any test not matched above is treated as a balance test; missing interval or
				// point counts become 0.
				viewModels.Add(new BalanceTestViewModel(test, measure.RegulationMeasureId)
				{
					UpdateInterval = measureTest.Interval ?? 0,
					NumberOfPoints = measureTest.NumPoints ?? 0,
					HasMeasureInstructions = hasMeasureInstructions
				});
			}

			#endregion

			// Every screen, including the derived symptoms screen, gets fresh trial data keyed by
			// its own test, its measure id and the measure test's survey id.
			viewModels = viewModels.Select(vm =>
			{
				var trialData = new TrialDataModel
				{
					TestId = (int)vm.Test,
					RegulationMeasureId = vm.RegulationMeasureId,
					OrganizationSurveyId = measureTest.OrganizationSurveyId,
				};

				vm.TrialData = trialData;

				return vm;
			}).ToList();

			return viewModels;
		}

		/// <summary>
		/// Links each screen to the next and numbers them; screens with IncludeInTestCount false
		/// share the number of the next counted screen. Example: [symptoms, A, B] gives numbers 1,
		/// 1, 2 and TotalTests 2.
		/// </summary>
		protected List<TestViewModel> PopulateNextViewModels(List<TestViewModel> viewModels)
		{
			var testsRemaining = viewModels.Count(x => x.IncludeInTestCount);
			var testCount = 1;

			var i = 0;
			foreach (var vm in viewModels)
			{
				// The last screen keeps whatever NextViewModel it already had, because no later
				// entry exists to assign.
				if (i + 1 < viewModels.Count)
					vm.NextViewModel = viewModels[i + 1];

				vm.TestNumber = testCount;
				vm.TotalTests = testsRemaining;

				i++;
				if (!vm.IncludeInTestCount) //is this a symptoms page, tests that might repeat, etc
					continue;
				testCount++;
			}

			return viewModels;
		}
		#endregion

		#region Populating TestBlueprints

		/// <summary>
		/// Measures come from the session's own measure list, ordered by the session protocol's
		/// items rather than by the list's order.
		/// </summary>
		public List<RegulationMeasure> GetMeasuresForSession(BaselineSession session)
		{
			var context = App.GetRealmInstance();
			var orgProtocol = context.All<OrganizationProtocol>().FirstOrDefault(x => x.OrganizationProtocolId == session.ProtocolId);
			var result = GetMeasuresForProtocol(orgProtocol, session.RegulationMeasures);
			return result;
		}

		public ExpSessionProfileTestBlueprint BuildTestBlueprint(BaselineSession session)
		{
			var context = App.GetRealmInstance();
			var orgProtocol = context.All<OrganizationProtocol>().FirstOrDefault(x => x.OrganizationProtocolId == session.ProtocolId);
			var measures = GetMeasuresForProtocol(orgProtocol, session.RegulationMeasures);
			// Session type ids 8, 9 and 11 set the isAssessment argument, which decides whether
			// measures may get a practice pass.
			var useTestsFromProtocol = session.BaselineSessionTypeId == 8 || session.BaselineSessionTypeId == 9 || session.BaselineSessionTypeId == 11 ? true : false;
			return BuildTestBlueprint(session.Profile, measures, session.IsNonBaseline == true, orgProtocol.SymptomsEnabled, orgProtocol.Id, null, useTestsFromProtocol);
		}

		/// <summary>
		/// Builds the whole plan: one repeater per measure, each holding an optional practice pass
		/// plus ExpectedTestsRequired scored passes, each pass holding one blueprint per
		/// deduplicated test.
		/// </summary>
		protected ExpSessionProfileTestBlueprint BuildTestBlueprint(Profile profile, List<RegulationMeasure> selectedMeasures, bool isEvent, bool symptomsEnabled, int? protocolId, string testName = null, bool isAssessment = true)
		{
			// Shared across all measures and passes, so only the first ReactionTime blueprint in
			// the whole plan includes the practice demo.
			var includePracticeDemo = true; //include only the first time a reaction test shows up

			var measuresToUse = new List<RegulationMeasure>();
			if (symptomsEnabled)
			{
				// A synthetic symptoms measure with id 9999 and a single test id 0 is placed first
				// when symptoms are enabled.
				measuresToUse.Add(new RegulationMeasure()
				{
					Name = "Symptoms Only",
					Description = "Symptoms Only",
					Id = 9999,
					RegulationMeasureId = 9999,
					Tests = { new RegulationMeasureTest() { TestId = 0 } }
				});
			}
			measuresToUse.AddRange(selectedMeasures);

			var profileTestBlueprint = new ExpSessionProfileTestBlueprint()
			{
				IsEvent = isEvent,
				IsAssessment = isAssessment,
				ProfileGender = profile.Gender,
				ProfileAge = profile.BirthDate?.DateTime.GetAgeInYears() ?? 0,
				TestData = new TestDataModel
				{
					ProfileId = profile.Id,
					IsEvent = isEvent,
					OrganizationProtocolId = protocolId,
					SessionTypeId = App.CurrentBaselineSession?.BaselineSessionTypeId,
					Name = testName
				}
			};
			foreach (var measure in measuresToUse)
			{
				// Practice passes are skipped for non-assessments, survey measures, the synthetic
				// 9999 measure and measure id 79.
				var practiceSequenceIsOk = isAssessment && !measure.IsSurveyMeasure() && measure.Id != 9999 &&
				                           measure.Id != 79;

				// Each repeater and pass gets its own non-Realm clone of the measure, so the
				// blueprint does not depend on the Realm object it was read from.
				var measureRepeater = new ExpSessionMeasureRepeater(profileTestBlueprint)
				{
					MeasureEntity = measure.CloneToNonRealmObject(),
					PracticeTestCount = practiceSequenceIsOk ? 1 : 0

				};

				// Repeat numbers start at 1; with a practice pass, practice is 1 and scored passes
				// are 2, 3 and so on, otherwise scored passes start at 1.
				var measureRepeatCount = (short)1;
				if (practiceSequenceIsOk)
				{
					measureRepeater.Measures.Add(new ExpSessionMeasureBlueprint(measureRepeater)
					{
						IsPracticeSequence = true,
						MeasureEntity = measure.CloneToNonRealmObject(),
						MeasureRepeatNumber = measureRepeatCount
					});
					measureRepeatCount++;
				}

				for (var i = 0; i < measureRepeater.ExpectedTestsRequired; i++)
				{
					measureRepeater.Measures.Add(new ExpSessionMeasureBlueprint(measureRepeater)
					{
						IsPracticeSequence = false,
						MeasureEntity = measure.CloneToNonRealmObject(),
						MeasureRepeatNumber = measureRepeatCount
					});
					measureRepeatCount++;
				}


				foreach (ExpSessionMeasureBlueprint measureBlueprint in measureRepeater.Measures)
				{
					var tests = RemoveMeasureTestDuplicates(measure.Tests);
					foreach (var descriptor in tests)
					{
						var blueprint = new ExpSessionTestResultBlueprint(measureBlueprint)
						{
							TestResultEntity = null,
							TestType = descriptor.CloneToNonRealmObject()
						};

						if (descriptor.TestId == (int)Tests.CuedStroopTouch || descriptor.TestId == (int)Tests.CuedStroopMovement)
						{
							// The set number cycles through App state with modulo 3. Example:
							// starting at 1, three Cued Stroop blueprints get 1, 2 and 0, leaving
							// the app at 1.
							blueprint.CuedStroopSetNumber = App.CurrentCuedStroopSetNumber;

							App.CurrentCuedStroopSetNumber = (App.CurrentCuedStroopSetNumber + 1) % 3;

						}

						if (descriptor.TestId == (int)Tests.ReactionTime)
						{
							blueprint.IncludePracticeDemo = includePracticeDemo;
							includePracticeDemo = false;
						}

						measureBlueprint.TestResults.Add(blueprint);
					}
				}
				profileTestBlueprint.MeasureRepeaters.Add(measureRepeater);
			}

			return profileTestBlueprint;
		}

		public List<RegulationMeasure> GetMeasuresForProtocol(OrganizationProtocol orgProtocol)
		{
			var context = App.GetRealmInstance();

			var allMeasures = context.All<RegulationMeasure>().ToList();
			return GetMeasuresForProtocol(orgProtocol, allMeasures);
		}

		/// <summary>
		/// Loads all measures once and reuses them for every protocol; null protocols are skipped,
		/// and measures shared by several protocols appear once per protocol.
		/// </summary>
		public List<RegulationMeasure> GetMeasuresForProtocols(IEnumerable<OrganizationProtocol> orgProtocols)
		{
			var context = App.GetRealmInstance();

			var allMeasures = context.All<RegulationMeasure>().ToList();
			var fullMeasuresList = new List<RegulationMeasure>();

			foreach (var orgProtocol in orgProtocols)
			{
				if (orgProtocol == null)
					continue;

				fullMeasuresList.AddRange(GetMeasuresForProtocol(orgProtocol, allMeasures));
			}

			return fullMeasuresList;
		}

		/// <summary>
		/// Looks up each protocol item in the supplied pool by RegulationMeasureId in
		/// RegulationMeasureOrder; an id with no match adds a null entry at that position.
		/// </summary>
		private List<RegulationMeasure> GetMeasuresForProtocol(OrganizationProtocol orgProtocol, List<RegulationMeasure> allMeasures)
		{
			var measures = new List<RegulationMeasure>();
			var ids = orgProtocol.Items.OrderBy(x => x.RegulationMeasureOrder).Select(x => x.RegulationMeasureId);
			foreach (var id in ids)
			{
				var measure = allMeasures.FirstOrDefault(x => x.RegulationMeasureId == id);
				measures.Add(measure);
			}

			return measures;
		}

		#endregion

		#region Get Tests

		/// <summary>
		/// Keeps only the first reaction-family test, the first impulse-control test and the first
		/// ReactionTime entry; all other tests pass through in their original order, duplicates
		/// included.
		/// </summary>
		private List<RegulationMeasureTest> RemoveMeasureTestDuplicates(IEnumerable<RegulationMeasureTest> measureTests)
		{
			var goodTests = new List<RegulationMeasureTest>();
			Tests testType;
			foreach (var measureTest in measureTests)
			{
				testType = (Tests)measureTest.TestId;
				if (testType.IsReaction() && goodTests.Any(x => ((Tests)x.TestId).IsReaction()))
					continue;

				if (testType.IsImpulseControl() && goodTests.Any(x => ((Tests)x.TestId).IsImpulseControl()))
					continue;

				if (testType == Tests.ReactionTime && goodTests.Any(x => x.TestId == (int)Tests.ReactionTime))
					continue;

				goodTests.Add(measureTest);
			}

			return goodTests;
		}

		/// <summary>
		/// Rebuilds screens from the given test to the end of its measure and renumbers them from
		/// 1, so earlier tests in the measure drop out of the chain.
		/// </summary>
		public List<TestViewModel> GetRefreshedTestViewModels(ITestResultBlueprint testBlueprint)
		{
			var testViewModels = CreateViewModelsForMeasure(testBlueprint.MeasureBlueprint, testBlueprint);

			return PopulateNextViewModels(testViewModels);
		}
		#endregion

		#endregion
	}
}
