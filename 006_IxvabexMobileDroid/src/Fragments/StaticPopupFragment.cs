/*
 * Shows a page chosen by the view model from the app's bundled web assets in a web view, and turns
 * button commands sent from the page's script into OkayCommand or CancelCommand. While the view
 * exists, it listens to the view model's PropertyChanged and calls UpdateData when DataJson
 * changes; OnDestroyView removes that handler.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using AndroidX.Lifecycle;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.Enums;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Services;

namespace Ixvabex.Mobile.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(StaticPopupBackStackViewModel),
        "fragmentContainer", true)]
    

    public class StaticPopupFragment : BaseWebViewFragment<StaticPopupViewModel>
    {
        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            return this.BindingInflate(Resource.Layout.fragment_webview, null);
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            Task.Delay(20).Wait();

            // The page name comes from ViewModel.PageType, so each page type needs a matching
            // .html file under WebViews/dist in the Android assets.
            var url = $"file:///android_asset/WebViews/dist/{ViewModel.PageType}.html";
            LoadWebView(url, UpdateData);

            SetupToolbar(false);

            // The toolbar is hidden only when the view model asks for it and the base class has
            // found a toolbar.
            if (ViewModel.HideNavigation && Toolbar != null)
            {
                Toolbar.Visibility = ViewStates.Gone;
            }

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            base.OnViewCreated(view, savedInstanceState);
        }

        

        public override void OnDestroyView()
        {
            if (ViewModel != null)
            {
                // Removing the handler stops the view model from holding on to this fragment and
                // calling into it after its view is gone.
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            base.OnDestroyView();
        }

        protected override void OnJsCommandReceived(object sender, Web.JsCommand e)
        {
            
            // Commands are matched by exact string, and any other command is ignored. ExecuteAsync
            // is not awaited, so this handler returns before the command finishes.
            if (e.Command == "okayButton")
            {
                ViewModel.OkayCommand.ExecuteAsync();
            }
            else if (e.Command == "cancelButton")
            {
                ViewModel.CancelCommand.ExecuteAsync();
            }
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only DataJson changes lead to UpdateData; changes to other properties pass through
            // without effect.
            if (e.PropertyName == nameof(ViewModel.DataJson))
            {
                UpdateData();
            }
        }

        void UpdateData(object sender = null, EventArgs eventArgs = null)
        {
        }
    }
}
