/*
 * Shows pre-test instructions as one link in a chain of view models. Okay navigates to the next
 * view model given at construction, passing the stored transition mode, and cancel closes this
 * screen. The fixed page type is serialized to JSON for the view.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.ViewModels.Base;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixvabex.Mobile.Core.ViewModels
{
	public class TestInstructionsViewModel : BaseChainableViewModel
    {
		public TestInstructionsViewModel(BaseChainableViewModel nextViewModel, string transitionMode)
        {
            NextViewModel = nextViewModel;
            TransitionMode = transitionMode;
			PageType = "pretestinstructions";
            OkayCommand = new MvxAsyncCommand(OkayClicked);
            CancelCommand = new MvxAsyncCommand(CancelClicked);
		}

        public override async void ViewAppeared()
        {
            base.ViewAppeared();
        }
        
        public object DataObject => new {
            page_type = PageType,
        };

        public string DataJson => Newtonsoft.Json.JsonConvert.SerializeObject(DataObject);

        private async Task OkayClicked()
        {
            // Navigates to the same NextViewModel instance it was given, with TransitionMode
            // passed under TransitionModeKey.
            await Navigation.Navigate(NextViewModel, new MvxBundle(new System.Collections.Generic.Dictionary<string, string>() { { "TransitionModeKey", TransitionMode } }));
        }

        private async Task CancelClicked()
        {
            await Navigation.Close(this);
        }

        public string PageType { get; }
        public string TransitionMode { get; }
        public IMvxAsyncCommand OkayCommand { get; }
        public IMvxAsyncCommand CancelCommand { get; }

        /// <summary>
        /// Hands the sound request straight to DeviceManager.
        /// </summary>
        public void PlaySound(SoundType soundType) {
            DeviceManager.PlaySound(soundType);
        }

        /// <summary>
        /// Null by default; nothing in this class sets or reads it.
        /// </summary>
        public List<int> TestIdsToPreload { get; set; } = null;
    }
}
