/*
 * Binds the sync options layout to SyncOptionsViewModel: the last-sync label shows SyncDateDisplay
 * and the sync button runs PerformSyncCommand, with the view model's title in the toolbar.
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
    /// Opened from the More tab: shows when the last sync ran and starts a sync.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainTabViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class SyncOptionsFragment : BaseFragment<SyncOptionsViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_syncOptions, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // This screen calls SetupToolbar rather than SetupToolbarManage, and binds no toolbar
            // button.
            SetupToolbar(true);

            var lastSync = View.FindViewById<TextView>(Resource.Id.lastSync);
            var sync = View.FindViewById<Button>(Resource.Id.sync);

            var set = this.CreateBindingSet<SyncOptionsFragment, SyncOptionsViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);
            // A TextView's text binds one way, so the label changes whenever the view model raises
            // a change for SyncDateDisplay.
            set.Bind(lastSync).To(vm => vm.SyncDateDisplay);
            // The button's default click binding runs PerformSyncCommand.
            set.Bind(sync).To(vm => vm.PerformSyncCommand);
            set.Apply();
        }
    }
}
