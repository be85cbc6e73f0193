using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using AndroidX.Fragment.App;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Ixvabex.Mobile.Droid.Implementations;

namespace Ixvabex.Mobile.Droid
{
    /// <summary>
    /// Fragments go onto the back stack of the activity on top (an INavigationManager) when that
    /// activity hosts the fragment's host view model; otherwise the base presenter shows the host.
    /// Closing the host's own view model finishes the activity, closing any other pops a fragment.
    /// </summary>
    public class ViewPresenter : MvxAppCompatViewPresenter
    {
        public ViewPresenter(IEnumerable<Assembly> androidViewAssemblies) : base(androidViewAssemblies)
        {
        }

        protected override Task<bool> ShowFragment(Type view, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var navigationManager = CurrentActivity as INavigationManager;
            var hostViewModel = (CurrentActivity as IMvxView)?.ViewModel;
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance;

            if (navigationManager == null || viewModel == null || attribute.ActivityHostViewModelType == null
                || !attribute.ActivityHostViewModelType.IsInstanceOfType(hostViewModel))
            {
                return base.ShowFragment(view, attribute, request);
            }

            var fragment = (Fragment)Activator.CreateInstance(view);
            ((IMvxView)fragment).ViewModel = viewModel;
            navigationManager.PushFragment(fragment);
            return Task.FromResult(true);
        }

        public override Task<bool> Close(IMvxViewModel viewModel)
        {
            if (CurrentActivity is INavigationManager navigationManager)
            {
                if ((CurrentActivity as IMvxView)?.ViewModel == viewModel)
                {
                    navigationManager.FinishActivity();
                }
                else
                {
                    navigationManager.PopFragment();
                }
                return Task.FromResult(true);
            }

            return base.Close(viewModel);
        }
    }
}
