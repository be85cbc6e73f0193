/*
 * Drives the sensor-check screen from HardwareVerificationViewModel. After the layout is inflated
 * with bindings, OnViewCreated finds the panels, the action button and the countdown overlay and
 * binds each to a view model flag or text, so the view model alone decides which step is on
 * screen. The progress bar is the one view updated by hand, through a PropertyChanged handler
 * added in OnViewCreated and removed in OnDestroyView, so the handler is attached only while a
 * view exists.
 */
using System.ComponentModel;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;

namespace Ixvabex.Mobile.Droid.Fragments
{
    /// <summary>
    /// Sensor check, opened from the More tab and from a test session. It goes on the test back
    /// stack either way, so Cancel and Finish return to the screen that opened it.
    /// </summary>
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class HardwareVerificationFragment : BaseFragment<HardwareVerificationViewModel>
    {
        /// <summary>
        /// Kept in a field, unlike the other views, because the property change handler reads it
        /// after OnViewCreated has returned.
        /// </summary>
        private ProgressBar _progressBar;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The returned view becomes View, from which OnViewCreated looks up its child views.
            return this.BindingInflate(Resource.Layout.fragment_hardwareVerification, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Called before the binding set is built below, which binds TitleTextView and
            // CancelButton.
            SetupToolbarManage(true);

            var startView = View.FindViewById<View>(Resource.Id.startView);
            var verifyingView = View.FindViewById<View>(Resource.Id.verifyingView);
            var successfulView = View.FindViewById<View>(Resource.Id.successfulView);
            var unsuccessfulView = View.FindViewById<View>(Resource.Id.unsuccessfulView);
            var unsuccessfulViewGyro = View.FindViewById<View>(Resource.Id.unsuccessfulViewGyro);
            var next = View.FindViewById<Button>(Resource.Id.next);
            var countdownOverlay = View.FindViewById<View>(Resource.Id.countdownOverlay);
            var countdownLabel = View.FindViewById<TextView>(Resource.Id.countdownLabel);
            // Assigned before the handler is subscribed below, so the handler never sees it unset;
            // it stays null only if the layout has no progressBar.
            _progressBar = View.FindViewById<ProgressBar>(Resource.Id.progressBar);

            var set = this.CreateBindingSet<HardwareVerificationFragment, HardwareVerificationViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            set.Bind(CancelButton).To(vm => vm.CancelCommand);

            // Each panel is hidden while its flag is false.
            set.Bind(startView).For(p => p.BindHidden()).To(vm => vm.ShowInstructions).WithConversion("BoolNegation");
            set.Bind(verifyingView).For(p => p.BindHidden()).To(vm => vm.IsVerifying).WithConversion("BoolNegation");
            set.Bind(successfulView).For(p => p.BindHidden()).To(vm => vm.HasSucceeded).WithConversion("BoolNegation");
            // The two failure panels follow separate flags, HasAccelFailed and HasPositionFailed,
            // so either can be shown without the other.
            set.Bind(unsuccessfulView).For(p => p.BindHidden()).To(vm => vm.HasAccelFailed).WithConversion("BoolNegation");
            set.Bind(unsuccessfulViewGyro).For(p => p.BindHidden()).To(vm => vm.HasPositionFailed).WithConversion("BoolNegation");

            // The one button runs the verification and, once it has passed, reads Finish and closes.
            set.Bind(next).For(p => p.BindHidden()).To(vm => vm.ShowNextButton).WithConversion("BoolNegation");
            set.Bind(next).For(b => b.Text).To(vm => vm.NextButtonText);
            // With no For, a button's command binding runs the command on click.
            set.Bind(next).To(vm => vm.RunVerificationCommand);

            set.Bind(countdownLabel).To(vm => vm.CountdownDisplay);
            // The overlay shows only while IsCountingDown is true, and its label follows
            // CountdownDisplay.
            set.Bind(countdownOverlay).For(p => p.BindHidden()).To(vm => vm.IsCountingDown).WithConversion("BoolNegation");
            // None of the bindings above takes effect until Apply runs.
            set.Apply();

            // ProgressAmount runs from 0 to 1 and the bar from 0 to its Max, so it is set by hand.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public override void OnDestroyView()
        {
            if (ViewModel != null)
            {
                // Matches the subscription in OnViewCreated; without it, a recreated view would
                // add a second handler while the old one still wrote to a discarded bar.
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            base.OnDestroyView();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.ProgressAmount) && _progressBar != null)
            {
                // The cast truncates: with a Max of 100, a ProgressAmount of 0.25 gives 25 and
                // 0.999 gives 99.
                _progressBar.Progress = (int)(ViewModel.ProgressAmount * _progressBar.Max);
            }
        }
    }
}
