/*
 * Collects a baseline code in a modal screen, either in one full-code field or as five
 * single-character fields, all bound two-way to the view model. ViewDidLoad sets ASCII keyboards
 * on every field and forced capitals on the digit fields, then binds the title, the error label's
 * text and visibility, the authentication spinner, and the cancel button. ViewWillAppear focuses
 * the full-code field so the keyboard is already up as the screen appears.
 */
using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Presenters.Attributes;
using MvvmCross.Platforms.Ios.Views;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.iOS.Controllers.Base;
using Ixvabex.Mobile.Core.ViewModels;
using UIKit;

namespace Ixvabex.Mobile.iOS.Controllers
{
	/// <summary>
	/// Baseline code view controller.
	/// </summary>
	[MvxFromStoryboard("BaselineCode")]
	[MvxModalPresentation(WrapInNavigationController = true)]
	[Register("BaselineCodeViewController")]
	public class BaselineCodeViewController : BaseViewController<BaselineCodeViewModel>
	{
		/// <summary>
		/// Setup the baseline code view controller
		/// </summary>
		/// <param name="handle"></param>
		public BaselineCodeViewController(IntPtr handle) : base(handle)
		{ }

		/// <summary>
		/// Initialize view
		/// </summary>
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			// CodeTextField gets the ASCII keyboard but keeps the default capitalization, unlike
			// the five digit fields below.
			CodeTextField.KeyboardType = UIKeyboardType.ASCIICapable;

			DigitOneTextField.KeyboardType = UIKeyboardType.ASCIICapable;
			DigitOneTextField.AutocapitalizationType = UITextAutocapitalizationType.AllCharacters;
			DigitTwoTextField.KeyboardType = UIKeyboardType.ASCIICapable;
			DigitTwoTextField.AutocapitalizationType = UITextAutocapitalizationType.AllCharacters;
			DigitThreeTextField.KeyboardType = UIKeyboardType.ASCIICapable;
			DigitThreeTextField.AutocapitalizationType = UITextAutocapitalizationType.AllCharacters;
			DigitFourTextField.KeyboardType = UIKeyboardType.ASCIICapable;
			DigitFourTextField.AutocapitalizationType = UITextAutocapitalizationType.AllCharacters;
			DigitFiveTextField.KeyboardType = UIKeyboardType.ASCIICapable;
			DigitFiveTextField.AutocapitalizationType = UITextAutocapitalizationType.AllCharacters;

			var set = this.CreateBindingSet<BaselineCodeViewController, BaselineCodeViewModel>();
			set.Bind(NavigationItem).For(p => p.Title).To(vm => vm.Title);

			set.Bind(CodeTextField).To(vm => vm.Code);

			// Each digit field maps to its own view model property, Digit1Text through Digit5Text,
			// in left-to-right order.
			set.Bind(DigitOneTextField).To(vm => vm.Digit1Text);
			set.Bind(DigitTwoTextField).To(vm => vm.Digit2Text);
			set.Bind(DigitThreeTextField).To(vm => vm.Digit3Text);
			set.Bind(DigitFourTextField).To(vm => vm.Digit4Text);
			set.Bind(DigitFiveTextField).To(vm => vm.Digit5Text);

			set.Bind(ErrorMessageLabel).For(p => p.Text).To(vm => vm.ErrorMessage);
			// BoolNegation shows the label only while IsCodeInvalid is true; its text comes from
			// ErrorMessage.
			set.Bind(ErrorMessageLabel).For(p => p.Hidden).To(vm => vm.IsCodeInvalid).WithConversion("BoolNegation", null);

			// The spinner is visible only while IsAuthenticating is true.
			set.Bind(ActivityIndicatorView).For(p => p.Hidden).To(vm => vm.IsAuthenticating).WithConversion("BoolNegation", null);

			set.Bind(ErrorMessageLabel).For(p => p.Text).To(vm => vm.ErrorMessage);
			set.Bind(CancelButton).To(vm => vm.DismissCommand);

			// Apply activates the bindings above; until it runs, none of the fields, labels or
			// buttons are connected to the view model.
			set.Apply();
		}

		public override void ViewWillAppear(bool animated)
		{
			// Requesting first responder here raises the keyboard as the screen animates in,
			// before the user taps anything.
			CodeTextField.BecomeFirstResponder();

			base.ViewWillAppear(animated);
		}

		[Outlet]
		UIActivityIndicatorView ActivityIndicatorView { get; set; }

		[Outlet]
		UIBarButtonItem CancelButton { get; set; }

		[Outlet]
		UITextField CodeTextField { get; set; }

		[Outlet]
		UITextField DigitFiveTextField { get; set; }

		[Outlet]
		UITextField DigitFourTextField { get; set; }

		[Outlet]
		UITextField DigitOneTextField { get; set; }

		[Outlet]
		UITextField DigitThreeTextField { get; set; }

		[Outlet]
		UITextField DigitTwoTextField { get; set; }

		[Outlet]
		UILabel ErrorMessageLabel { get; set; }

		protected override void ReleaseDesignerOutlets()
		{
		}
	}
}
