/*
 * Custom MvvmCross iOS presenter: each navigation stack it creates is a BaseNavController, and
 * closing certain view models dismisses the topmost modal instead of using the default lookup.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using MvvmCross.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using UIKit;

namespace Ixvabex.Mobile.iOS
{
    public class ViewPresenter : MvxIosViewPresenter
    {
        public ViewPresenter(IUIApplicationDelegate applicationDelegate, UIWindow window)
            : base(applicationDelegate, window)
        {
        }

        /// <summary>
        /// Wrapping stacks in BaseNavController makes their status bar and orientation follow the
        /// visible screen.
        /// </summary>
        protected override MvxNavigationController CreateNavigationController(UIViewController viewController)
        {
            return new BaseNavController(viewController);
        }

        public async override Task<bool> Show(MvxViewModelRequest request)
        {
            return await base.Show(request);
        }

        public async override Task<bool> Close(IMvxViewModel viewModel)
        {
            // Because "is" also matches subclasses, any view model derived from the listed
            // abstract bases takes this path too.
            if (viewModel is TestViewModel
                || viewModel is TestInstructionsViewModel
                || viewModel is AbstractProfileTestViewModel
                || viewModel is ProfileTestNotesViewModel
                || viewModel is BaselineProcedureViewModel
                || viewModel is PasscodeViewModel
                || viewModel is AbstractOrganizationsViewModel
                || viewModel is AbstractNewManageProfileViewModel
                || viewModel is ManageBaselineSessionViewModel
                || viewModel is StaticPopupViewModel
                || viewModel is AbstractShareCodeViewModel
                || viewModel is AbstractShareProfileViewModel)
            {
                // The last modal is closed whatever controller actually hosts the view model; with
                // no modal open, control falls through to base.Close.
                var lastModal = ModalViewControllers.LastOrDefault();

                if (lastModal != null)
                {
                    return await CloseModalViewController(lastModal, new MvxModalPresentationAttribute());
                }
            }

            return await base.Close(viewModel);
        }
    }
}
