/*
 * Backs a back-navigation screen for a test. Creating it resets App.IsTestCancelled to false, and
 * its dismiss command closes the screen.
 */
using MvvmCross.Commands;
using System;


namespace Ixvabex.Mobile.Core.ViewModels
{
    public class TestBackStackViewModel : ViewModels.Base.BaseViewModel
    {
        public TestBackStackViewModel()
        {
		    App.IsTestCancelled = false; 
		    BackConfirmCommand = new MvxCommand (BackConfirm);
		    DismissCommand = new MvxCommand (async () => await Navigation.Close (this));
        }


        private async void BackConfirm()
		{
        }

        public IMvxCommand BackConfirmCommand { get; }
		public IMvxCommand DismissCommand { get; }
    }
}
