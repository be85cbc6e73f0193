/*
 * Edits a test's notes by binding the notes field and the toolbar's title, Cancel and Save to
 * ProfileTestNotesViewModel; the fragment keeps no state of its own.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// Edits a test's notes, opened from the profile test screen into its own back stack activity.
    /// </summary>
    [MvxFragmentPresentation(typeof(ProfileTestNotesBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class ProfileTestNotesFragment : BaseFragment<ProfileTestNotesViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_profileTestNotes, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Called before the bindings below, which use CancelButton and SaveButton.
            SetupToolbarManage(false);

            var notes = View.FindViewById<EditText>(Resource.Id.notes);

            var set = this.CreateBindingSet<ProfileTestNotesFragment, ProfileTestNotesViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            // Cancel runs DismissCommand and Save runs SaveCommand; the fragment adds no click
            // handlers of its own.
            set.Bind(CancelButton).To(vm => vm.DismissCommand);
            set.Bind(SaveButton).To(vm => vm.SaveCommand);
            // An EditText's text binds two-way by default, so typed notes are already in Notes
            // when Save runs SaveCommand.
            set.Bind(notes).To(vm => vm.Notes);
            set.Apply();
        }
    }
}
