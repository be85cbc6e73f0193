/*
 * Builds the instructions screen for a test. The constructor picks a video file from the guide
 * name and app environment, forms its URL with the platform name, and sets an upper-case custom
 * title for organization tests. The begin command closes the screen and navigates to
 * NextViewModel, and the Android command opens the video screen with an os query added. Screen
 * brightness is set to full on creation.
 */
using MvvmCross.Commands;
using Ixvabex.Common.Libraries.Enums;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Utils.Result;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ixvabex.Mobile.Core.ViewModels
{
    [Obsolete]
    public class InstructionsViewModel : TestViewModel
    {
        private string _guideName;
        /// <summary>
        /// Kept out of the test count; GuideName returns the name passed to the constructor.
        /// </summary>
        public override bool IncludeInTestCount => false;
        public override string GuideName => _guideName;


        public bool OkButtonClicked { get; set; } = false;

        public string Url { get; set; }
        public string InstructionsTitle { get; set; }
        public bool ShowCustomInstructionsTitle { get; set; }
        public IMvxAsyncCommand BeginTestCommand { get; }
        public IMvxAsyncCommand AndroidSeeVideoCommand { get; }

        public InstructionsViewModel(string guideName, Tests testType, int? protocolId, string instructionsTitle = "") : base(testType, 0)
        {
            ProtocolId = protocolId;
            // Stays empty on platforms other than iOS and Android, leaving an empty path segment
            // in the URL.
            string os = "";
            string fileName = null;

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                os = "ios";
            }
            else if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                os = "android";
            }

            // Guide names not listed, or an environment that is neither sports nor impairment,
            // leave fileName null and so Url null.
            if (AppEnvironment.IsSports)
            {
                switch (guideName)
                {
                    case "InstructionsBalance":
                        fileName = "howto-balance-testing.mp4";
                        break;
                    case "InstructionsImpulseControl":
                        fileName = "howto-impulse-control-test.mp4";
                        break;
                    case "InstructionsInspectionTime":
                        fileName = "howto-inspection-time-test.mp4";
                        break;
                    case "InstructionsMemory":
                        fileName = "howto-memory-testing.mp4";
                        break;
                    case "InstructionsNumberCounting":
                        fileName = "howto-memory-testing.mp4";
                        break;
                    case "InstructionsMultipleObjectTracking":
                        fileName = "howto-multiple-obect-tracking-testing.mp4";
                        break;
                    case "InstructionsReaction":
                        fileName = "howto-reaction-time-testing.mp4";
                        break;
                    default:
                        break;
                }
            }
            else if (AppEnvironment.IsImpairment)
            {
                switch (guideName)
                {
                    case "InstructionsBalance":
                        fileName = "balance-testing.mp4";
                        break;
                    case "InstructionsImpulseControl":
                        fileName = "impulse-control-test.mp4";
                        break;
                    case "InstructionsInspectionTime":
                        fileName = "inspection-time-test.mp4";
                        break;
                    case "InstructionsMemory":
                        fileName = "balance-testing.mp4";
                        break;
                    case "InstructionsNumberCounting":
                        fileName = "balance-testing.mp4";
                        break;
                    case "InstructionsMultipleObjectTracking":
                        fileName = "balance-testing.mp4";
                        break;
                    case "InstructionsReaction":
                        fileName = "reaction-time-testing.mp4";
                        break;
                    default:
                        break;
                }
            }
            // Organization tests and the organization survey guide show the passed title in upper
            // case; all others show an empty title.
            if (Test == Tests.Organization || guideName == "InstructionsOrganizationSurvey")
            {
                ShowCustomInstructionsTitle = true;
                InstructionsTitle = instructionsTitle.ToUpper();
            }
            else
            {
                ShowCustomInstructionsTitle = false;
                InstructionsTitle = "";
            }
            
            // For example, iOS in the sports environment with InstructionsReaction gives
            // ContentBaseUrl + "/videos/ios/howto-reaction-time-testing.mp4".
            if (fileName == null)
                Url = null;
            else
                Url = AppEnvironment.ContentBaseUrl + "/videos/" + os + "/" + fileName;

            _guideName = guideName;
            BeginTestCommand = new MvxAsyncCommand(BeginTest);
            AndroidSeeVideoCommand = new MvxAsyncCommand(AndroidSeeVideo);
            // Brightness failures are logged and swallowed so that construction still finishes.
            try
            {
                DeviceManager.SetBrightness(1);
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e);
            }
        }

        /// <summary>
        /// Runs the base handler first, then shows the cancelled popup only when returning from a
        /// memory pause.
        /// </summary>
        public async override void ViewAppeared()
        {
            base.ViewAppeared();
            if (IsReturningFromMemoryPause)
            {
                await ShowTestCancelledPopup();
            }
        }
        /// <summary>
        /// Closes the test screen, blocks for 18 ms, then navigates to NextViewModel.
        /// </summary>
        private async Task BeginTest()
        {
            TestClosing();
            Task.Delay(18).Wait();
            await Navigation.Navigate(NextViewModel);
        }

        /// <summary>
        /// Adds os=android as a query to the video URL before passing it to the video screen.
        /// </summary>
        private async Task AndroidSeeVideo()
        {
            await Task.Delay(18);
            await Navigation.Navigate<VideoViewModel, string>(Url + "?os=android");
        }
    }
}
