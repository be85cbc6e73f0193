/*
 * Shows a screen whose setup button runs the view model's SetupCommand. OnCreateView inflates the
 * layout with binding support; OnViewCreated then finds the button and binds it, once the view
 * exists.
 */
using Android.Content;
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
    /// Shown in the login host's "fragmentContainer" and added to the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(LogInBackStackViewModel), "fragmentContainer", true)]
    public class PasscodeAnnouncementFragment : BaseFragment<PasscodeAnnouncementViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // With a null root, the layout's root view is returned unattached, and the fragment
            // manager places it in the container.
            var view = this.BindingInflate(Resource.Layout.fragment_passcodeAnnouncement, null);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var nextBtn = View.FindViewById<Button>(Resource.Id.setup);

            var set = this.CreateBindingSet<PasscodeAnnouncementFragment, PasscodeAnnouncementViewModel>();
            set.Bind(nextBtn).To(vm => vm.SetupCommand);
            // None of the bindings in the set take effect until Apply runs.
            set.Apply();
        }
    }
}
