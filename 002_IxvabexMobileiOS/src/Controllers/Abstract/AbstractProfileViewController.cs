/*
 * Provides the shared base for profile screens drawn in a web view. Each instance takes the
 * profile web view from the inherited holder when it is constructed, binds the navigation title to
 * the view model, and calls the subclass's UpdateData whenever the view model's Json property
 * changes. When the screen disappears, the web view is detached, made invisible and re-added to
 * the key window, so it stays in a window instead of being left without a superview. The screen is
 * locked to portrait.
 */
using System;
using System.ComponentModel;
using Foundation;
using CoreGraphics;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using Newtonsoft.Json;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Tables;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.iOS.Controllers.Base;
using UIKit;
using Ixvabex.Mobile.Core;
using Ixvabex.Mobile.Core.Services;
using Ixvabex.Mobile.Core.Sports.Tables;
using Ixvabex.Mobile.iOS.Controllers.Sports;
using Ixvabex.Mobile.iOS.Extensions;
using Xamarin.Essentials;
using VersionTracking = Xamarin.Essentials.VersionTracking;
using WebKit;

namespace Ixvabex.Mobile.iOS.Controllers.Abstract
{
    public abstract class AbstractProfileViewController<T> : BaseWebViewController<T> where T : AbstractProfileViewModel
    {
        [Outlet]
        public UIBarButtonItem ActionsButton { get; set; }
        /// <summary>
        /// Subclasses implement this to push the current view-model data into the web view. The
        /// default null arguments let ViewModel_PropertyChanged call it with no arguments, and the
        /// signature also fits an EventHandler delegate.
        /// </summary>
        protected abstract void UpdateData(object sender = null, EventArgs eventArgs = null);

        /// <summary>
        /// Both constructors assign the same holder web view, so instances created in code and
        /// instances loaded from a nib start out the same way.
        /// </summary>
        protected AbstractProfileViewController() 
        {
                WebView = webViewHolder.ProfileWebView;
        }

        protected AbstractProfileViewController(IntPtr handle) : base(handle) 
        {
                WebView = webViewHolder.ProfileWebView;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The binding set is typed to the abstract view model, so the Title binding works for
            // every concrete T.
            var set = this.CreateBindingSet<AbstractProfileViewController<T>, AbstractProfileViewModel>();
            set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);
            set.Apply();
        }
        
        public void TestClicked(int profileTestId)
        {
            var model = ViewModel;

            for (var i = 0; i < model.ProfileTests.Count; i++)
            {
                var test = model.ProfileTests[i].Id;
            }
        }
        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);
        }
        
        public override async void ViewDidAppear(bool animated)
        {
         
            base.ViewDidAppear(animated);
            
            try
            {
                var org = App.GetCurrentOrganization();
                if (org != null)
                {
                    var res = org.EnableNewTestViewVisualizations;
                }
            }
            catch (Exception e)
            {
                DebugHelper.DebugException(e);
            }
        }
        
        public override void ViewDidDisappear(bool animated)
        {
            
            base.ViewDidDisappear(animated);

            // Detaching, setting alpha to zero and then re-adding to the key window keeps the web
            // view in a window while it is invisible, after this screen has gone.
            WebView.RemoveFromSuperview();
            WebView.Alpha = 0.0f;
            
           
            UIApplication.SharedApplication.KeyWindow.AddSubview(WebView);
        }

        public override void ViewWillLayoutSubviews()
        {
            base.ViewWillLayoutSubviews();
        }

        protected override void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Json changes trigger a refresh, and this override does not forward other
            // properties to the base handler.
            if (e.PropertyName == nameof(AbstractProfileViewModel.Json))
            {
                UpdateData();
            }
        }
        

        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations()
        {
            return UIInterfaceOrientationMask.Portrait;
        }

        /// <summary>
        /// Matches the portrait-only mask above, so presentation never has to rotate.
        /// </summary>
        public override UIInterfaceOrientation PreferredInterfaceOrientationForPresentation()
        {
            return UIInterfaceOrientation.Portrait;
        }
    }
}
