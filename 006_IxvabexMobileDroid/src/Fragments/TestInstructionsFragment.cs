/*
 * Shows the test instructions page from the bundled web assets in a web view and hides the toolbar
 * whenever one exists. It reacts to commands from the page's script by playing a sample sound or
 * by running OkayCommand or CancelCommand.
 */
using System;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Services;
using Ixvabex.Mobile.Droid.Web;

namespace Ixvabex.Mobile.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(TestBackStackViewModel),
        "fragmentContainer", true)]
    

    public class TestInstructionsFragment : BaseWebViewFragment<TestInstructionsViewModel>
    {
        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            System.Threading.Tasks.Task.Delay(20).Wait();

            // The asset file name is the view model's PageType, so a matching .html file must
            // exist under WebViews/dist.
            var url = $"file:///android_asset/WebViews/dist/{ViewModel.PageType}.html";
            LoadWebView(url, UpdateData);

            

            SetupToolbar(false);

            // The toolbar is hidden whenever the base class provides one, and nothing in the view
            // model can keep it visible.
            if (Toolbar != null)
                Toolbar.Visibility = ViewStates.Gone;


            base.OnViewCreated(view, savedInstanceState);
        }

       

        public override void OnDestroyView()
        {
            base.OnDestroyView();
        }

        protected override void OnJsCommandReceived(object sender, JsCommand e)
        {
            // playTestSound is checked on its own, before the okay/cancel chain. A command that
            // matches none of the three strings does nothing, and the async commands are started
            // without being awaited.
            if (e.Command == "playTestSound")
            {
                ViewModel.PlaySound(SoundType.PositiveEffectSound);
            }

            if (e.Command == "okayButton")
            {
                ViewModel.OkayCommand.ExecuteAsync();
            }
            else if (e.Command == "cancelButton")
            {
                ViewModel.CancelCommand.ExecuteAsync();
            }
        }

        void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
        }
    }
}
