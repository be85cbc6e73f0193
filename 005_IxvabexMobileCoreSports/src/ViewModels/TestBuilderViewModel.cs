/*
 * Checks the test builder's selected protocol and hands its measures to the sports protocol
 * service to start testing. The builder closes only when the service reports that it is
 * proceeding. A missing protocol, or one with no measures and symptoms disabled, ends with a
 * warning alert instead. An unsaved event is stored before the handoff, and IsSaveClicked with a
 * loading indicator spans the whole run.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Models;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Realms;

namespace Ixvabex.Mobile.Core.Sports.ViewModels
{
    public class TestBuilderViewModel : AbstractTestBuilderViewModel
    {
        public override async Task ContinueToTests()
        {
            // IsSaveClicked blocks repeated taps while a run is in progress; it is reset on the
            // paths that leave the builder open.
            if (IsSaveClicked)
            {
                return;
            }
            IsSaveClicked = true;
            ShowLoading("Processing...");

            IEnumerable<RegulationMeasure> selectedMeasures = new List<RegulationMeasure>();
            var organizationProtocol = TestAndCodeBuilderService.CurrentTestAndCodeBuilder.Protocol;
            if (organizationProtocol != null)
            {

                // A protocol item with RegulationMeasureId 9999 switches symptoms on, so a
                // protocol whose only item is that one can still continue. Null measures are
                // dropped from the selection.
                if (organizationProtocol.Items.Any(x => x.RegulationMeasureId == 9999))
                {
                    organizationProtocol.SymptomsEnabled = true;
                }
                selectedMeasures = ProtocolService.GetMeasuresForProtocol(organizationProtocol).Where(x => x != null);
            }
            else
            {
                HideLoading();
                IsSaveClicked = false;
                await Dialogs.AlertAsync("You must select a Protocol or at least one Measure to continue.", "Warning");
                return;
            }

            var testAndCodeEvent = TestAndCodeBuilderService.CurrentTestAndCodeBuilder.CurrentEvent;
            if (testAndCodeEvent != null)
            {
                // An event that has never been saved (Id 0) is stored before tests start; events
                // that already have an id are left as they are.
                if (testAndCodeEvent.Id == 0)
                {
                    await App.SaveEvent(testAndCodeEvent);
                }
            }

            var selectedMeasuresList = selectedMeasures.ToList();
            if (selectedMeasuresList.Any() || organizationProtocol.SymptomsEnabled)
            {
                var currentTestBuilder = TestAndCodeBuilderService.CurrentTestAndCodeBuilder;
                App.CurrentMeasures = selectedMeasuresList;
                // ProtocolService is cast to SportsProtocolService, which throws
                // InvalidCastException for any other implementation. The builder is closed only
                // when the result reports that it is proceeding to a test.
                var result = await ((Sports.Services.SportsProtocolService)ProtocolService).ProceedToTestsFromTestBuilder(
                    TestAndCodeBuilderService.CurrentTestAndCodeBuilder,
                    selectedMeasuresList.ToList(),
                    Dialogs
                );
                HideLoading();
                IsSaveClicked = result.IsProceedingToTest;
                if (result.IsProceedingToTest)
                {
                    Navigation.Close(this);
                }
            }
            else
            {
                HideLoading();
                IsSaveClicked = false;
                await Dialogs.AlertAsync("You must select a Protocol or at least one Measure to continue.", "Warning");
                return;
            }
        }
    }
}
