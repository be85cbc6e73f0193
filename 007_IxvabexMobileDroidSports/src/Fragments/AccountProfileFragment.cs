/*
 * Shows the account profile screen in the fragmentContainer of the ProfileBackStackViewModel host.
 * OnCreateView inflates the layout through MvvmCross so that XML bindings attach. OnViewCreated
 * binds the test-status views' visibility to IsInTestWindow and IsNextTestSectionHidden, binds the
 * countdown texts and title, and wires the two buttons to their commands. OnStart fills the alert
 * panel from the first true flag in a fixed order and falls back to the test-now text. The alert
 * panel is set by hand, not bound, so it changes only when OnStart runs again.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Droid.Fragments.Base;


namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// The true argument adds this fragment to the back stack when it is shown.
    /// </summary>
    [MvxFragmentPresentation(typeof(ProfileBackStackViewModel), "fragmentContainer", true)]
    public class AccountProfileFragment : BaseFragment<AccountProfileViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // BindingInflate lets bindings declared in the layout XML resolve against
            // AccountProfileViewModel.
            return this.BindingInflate(Resource.Layout.fragment_accountprofile, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar(true);

            var takeBaselineSessionButton = View.FindViewById<Button>(Resource.Id.takeBaselineButton);
            var testStatusImageview = View.FindViewById<ImageView>(Resource.Id.testStatusImageview);
            var nextTestSectionLayout = View.FindViewById<LinearLayout>(Resource.Id.nextTestSectionLayout);
            var nextTestLabelTextView = View.FindViewById<TextView>(Resource.Id.nextTestLabelTextView);
            var testCountDownTextLabelVisible = View.FindViewById<TextView>(Resource.Id.testCountdownLabelTextView);
            var testCountDownTextLabelHidden = View.FindViewById<TextView>(Resource.Id.hiddenCountdownLabelTextView);
            var beginTestingProcessButton = View.FindViewById<Button>(Resource.Id.beginTestingProcessBtn);

            var bindingSet = this.CreateBindingSet<AccountProfileFragment, AccountProfileViewModel>();

            // BindHidden hides a view when its value is true. With IsInTestWindow true, the status
            // image and the next-test label are hidden. The hidden-countdown label is shown then,
            // because BoolNegation turns true into false.
            bindingSet.Bind(testStatusImageview).For(p => p.BindHidden()).To(vm => vm.IsInTestWindow);
            bindingSet.Bind(nextTestSectionLayout).For(p => p.BindHidden()).To(vm => vm.IsNextTestSectionHidden);
            bindingSet.Bind(nextTestLabelTextView).For(p => p.BindHidden()).To(vm => vm.IsInTestWindow);
            bindingSet.Bind(testCountDownTextLabelHidden).For(p => p.BindHidden()).To(vm => vm.IsInTestWindow).WithConversion("BoolNegation");
            bindingSet.Bind(testCountDownTextLabelVisible).For(p => p.BindHidden()).To(vm => vm.IsNextTestSectionHidden);

            // Two labels share TestCountdownText, and which one shows depends on IsInTestWindow.
            // The other countdown label shows NextTestLabelText and hides with the next-test
            // section.
            bindingSet.Bind(testCountDownTextLabelHidden).For(p => p.Text).To(vm => vm.TestCountdownText);
            bindingSet.Bind(nextTestLabelTextView).For(p => p.Text).To(vm => vm.TestCountdownText);
            bindingSet.Bind(testCountDownTextLabelVisible).For(p => p.Text).To(vm => vm.NextTestLabelText);

            bindingSet.Bind(TitleTextView).To(vm => vm.Title);
            // Binding a Button straight to a command runs that command on click.
            bindingSet.Bind(beginTestingProcessButton).To(vm => vm.BeginTestingProcessCommand);
            bindingSet.Bind(takeBaselineSessionButton).To(vm => vm.TakeBaselineSessionCommand);

            bindingSet.Apply();
        }

        /// <summary>
        /// The views are looked up again here because the alert panel is filled on each start
        /// rather than bound.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            var icon = View.FindViewById<ImageView>(Resource.Id.alertImageView);
            var alertLabel = View.FindViewById<TextView>(Resource.Id.alertLabelTextView);
            var alertText = View.FindViewById<TextView>(Resource.Id.alertTextTextView);
            var beginTestingProcessButton = View.FindViewById<Button>(Resource.Id.beginTestingProcessBtn);

            // The order sets precedence. If HasFailedTest and HasScheduledTest are both true, the
            // failed icon and text win. The begin button is greyed in the failed, missed, passed
            // and upcoming branches, but only its background changes and its command binding
            // stays.
            if (ViewModel.HasFailedTest) {
                icon.SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.alert_icon));
                beginTestingProcessButton.SetBackgroundColor(Android.Graphics.Color.LightGray);
                alertLabel.Text = ViewModel.TestFailedHeader;
                alertText.Text = ViewModel.TestFailedBody;
            } else if (ViewModel.HasFailedFirstTest) {
                icon.SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.clipboard_icon));
                alertLabel.Text = ViewModel.FirstTestFailedHeader;
                alertText.Text = ViewModel.FirstTestFailedBody;
            } else if (ViewModel.HasMissedTest) {
                icon.SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.clock_icon));
                beginTestingProcessButton.SetBackgroundColor(Android.Graphics.Color.LightGray);
                alertLabel.Text = ViewModel.TestMissedHeader;
                alertText.Text = ViewModel.TestMissedBody;
            } else if (ViewModel.HasScheduledTest) {
                icon.SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.clipboard_icon));
                alertLabel.Text = ViewModel.TestNowHeader;
                alertText.Text = ViewModel.TestNowBody;
            } else if (ViewModel.HasPassedTest) {
                icon.SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.testsuccess_icon));
                beginTestingProcessButton.SetBackgroundColor(Android.Graphics.Color.LightGray);
                alertLabel.Text = ViewModel.TestCompletedHeader; ;
                alertText.Text = ViewModel.TestCompletedBody; ;
            } else if (ViewModel.HasUpcomingScheduledTest) {
                icon.SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.clipboard_icon));
                beginTestingProcessButton.SetBackgroundColor(Android.Graphics.Color.LightGray);
                alertLabel.Text = ViewModel.UpcomingTestHeader;
                alertText.Text = ViewModel.UpcomingTestBody;
            } else {
                icon.SetImageDrawable(ContextCompat.GetDrawable(Context, Resource.Drawable.clipboard_icon));
                alertLabel.Text = ViewModel.TestNowHeader;
                alertText.Text = ViewModel.TestNowBody;
            }
        }
    }
}
