/*
 * Builds the "More" tab menu. It inflates a bound layout, finds each menu row and sends its clicks
 * to a view-model command, then binds the title and the unsynced-tests label. The PIN rows depend
 * on the current account and organization, so they are set up in SetupConditionalMenuItems. That
 * method runs once when the view is created and again after a PIN is removed, so the labels and
 * visibility follow the new state. Every lookup goes through this.View, so none of this can run
 * before the fragment's view exists.
 */
using System;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Android.Views;
using Android.Widget;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    [MvxFragmentPresentation(typeof(MainTabViewModel), "fragmentContainer", true)]
    public class MoreFragment : BaseFragment<MoreViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // The base result is discarded. The fragment's view comes from BindingInflate, which
            // attaches the layout's MvvmCross bindings to this fragment's binding context.
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.fragmentmore, null);
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar(false);

            // These lookups use this.View, which Android sets only after OnCreateView returns, so
            // they belong here rather than in OnCreateView.
            var btnSync = this.View.FindViewById<RelativeLayout>(Resource.Id.buttonResources);
            var lblUnsyncedTests = this.View.FindViewById<TextView>(Resource.Id.lblUnsyncedTests);
            var btnVerifyHardware = this.View.FindViewById<LinearLayout>(Resource.Id.buttonHardwareVerification);
            var btnHelp = this.View.FindViewById<LinearLayout>(Resource.Id.buttonHelp);
            var btnAbout = this.View.FindViewById<LinearLayout>(Resource.Id.buttonAbout);
            var btnChangePassword = this.View.FindViewById<LinearLayout>(Resource.Id.buttonChangePassword);
            var btnLogout = this.View.FindViewById<LinearLayout>(Resource.Id.buttonLogout);
            // This is called before the bindings below and also depends on this.View being set.
            SetupConditionalMenuItems();
            btnSync.Click += (sender, e) => { ViewModel.ShowSyncOptionsCommand.Execute(); };
            btnVerifyHardware.Click += (sender, e) => { ViewModel.ShowHardwareVerificationCommand.Execute(); };
            btnHelp.Click += (sender, e) => { ViewModel.ShowHelpCommand.Execute(); };
            btnAbout.Click += (sender, e) => { ViewModel.ShowAboutCommand.Execute(); };
            btnChangePassword.Click += (sender, e) => { ViewModel.ShowChangePasswordCommand.Execute(); };
            btnLogout.Click += (sender, e) => { ViewModel.LogOutCommand.Execute(); };

            var set = this.CreateBindingSet<MoreFragment, MoreViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            set.Bind(lblUnsyncedTests).To(vm => vm.UnsyncedTestDisplay);
            // The label is hidden when there are no unsynced items. For example, HasUnsyncedItems
            // false is negated to true and fed to BindHidden, which hides the label.
            set.Bind(lblUnsyncedTests).For(p => p.BindHidden()).To(vm => vm.HasUnsyncedItems).WithConversion("BoolNegation");
            set.Apply();
        }

        public void SetupConditionalMenuItems()
        {
            var btnChangePasscode = this.View.FindViewById<LinearLayout>(Resource.Id.buttonChangePasscode);
            var txtChangePasscode = this.View.FindViewById<TextView>(Resource.Id.textViewChangePasscode);
            var btnRemovePasscode = this.View.FindViewById<LinearLayout>(Resource.Id.buttonRemovePasscode);
            var txtRemovePasscode = this.View.FindViewById<TextView>(Resource.Id.textViewRemovePasscode);
            // There are three outcomes. If the account has a non-empty passcode, the row reads
            // "Change PIN" and a remove row may be shown. If the account is null or its passcode
            // is empty, the row reads "Add PIN" and the remove row is hidden. Both labels use the
            // same click handler.
            if (App.GetCurrentAccount() != null && !string.IsNullOrEmpty(App.GetCurrentAccount().Passcode))
            {
                txtChangePasscode.Text = "Change PIN";
                // The handler is removed before it is added, so repeated calls leave exactly one
                // subscription. Without the removal, each refresh would add another handler and
                // one tap would run the command several times.
                btnChangePasscode.Click -= ChangePasscodeClicked;
                btnChangePasscode.Click += ChangePasscodeClicked;
                // The remove row appears only when an organization is known and its
                // IsPasscodeEnabled is false. A null organization falls to the else branch and
                // hides the row.
                if (App.GetCurrentOrganization() != null && !App.GetCurrentOrganization().IsPasscodeEnabled)
                {
                    btnRemovePasscode.Visibility = ViewStates.Visible;
                    txtRemovePasscode.Text = "Remove PIN";
                    btnRemovePasscode.Click -= RemovePasscodeClicked;
                    btnRemovePasscode.Click += RemovePasscodeClicked;
                }
                else
                {
                    btnRemovePasscode.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                txtChangePasscode.Text = "Add PIN";
                btnChangePasscode.Click -= ChangePasscodeClicked;
                btnChangePasscode.Click += ChangePasscodeClicked;
                btnRemovePasscode.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Both the "Add PIN" and "Change PIN" states use this handler. The view model's command
        /// decides what happens next.
        /// </summary>
        private void ChangePasscodeClicked(object sender, EventArgs e)
        {
            ViewModel.ChangePasscodeCommand.Execute();
        }

        /// <summary>
        /// RemovePasscodeAsync is awaited, so the menu refresh runs after the passcode is
        /// cleared.
        /// </summary>
        private async void RemovePasscodeClicked(object sender, EventArgs e)
        {
            await ViewModel.RemovePasscodeAsync();
            SetupConditionalMenuItems();
        }
    }
}
