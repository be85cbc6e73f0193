/*
 * Shows the test instructions screen, and either waits for the user to confirm or, on a repeat
 * showing, starts the test straight away. OnCreateView may lock the screen to portrait and
 * inflates a bound layout. OnViewCreated wires the buttons and the instruction image according to
 * the view model's OkButtonClicked flag. The OK handler and the repeat-showing branch are linked
 * through that flag: once it is set, the next view creation skips the prompt.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;

namespace Ixvabex.Mobile.Droid.Fragments
{
    /// <summary>
    /// Placed in the "fragmentContainer" view of the screen that hosts TestBackStackViewModel.
    /// </summary>
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", true)]
    public class InstructionsFragment : BaseFragment<InstructionsViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Portrait is forced only while OK has not been clicked, so that a landscape request
            // from the OK handler is not undone when the view is rebuilt.
            if (
                Resources.GetBoolean(Resource.Boolean.portraitOnly) && 
                !ViewModel.OkButtonClicked
            )
            {
                Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            }

            return this.BindingInflate(Resource.Layout.fragment_instructions, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var cancelButton = View.FindViewById<Button>(Resource.Id.cancel);
            var okButtonButton = View.FindViewById<Button>(Resource.Id.ok);
            var seeVideo = View.FindViewById<ImageView>(Resource.Id.seeHowItWorksButton);
            var instructionsImage = View.FindViewById<ImageView>(Resource.Id.instructionsImageView);
            var customInstructionsTitle = View.FindViewById<TextView>(Resource.Id.customTitle);

            // The instruction drawable is found by the lowercased GuideName; GetIdentifier yields
            // 0 when no such drawable exists.
            int setarrowid = Resources.GetIdentifier(
                (ViewModel as TestViewModel).GuideName.ToLower(),
                "drawable",
                Activity.PackageName
            );

            // With no Url, the video button is set to Gone, so it takes no space in the layout.
            if (ViewModel.Url != null)
            {
                seeVideo.Click += async (object sender, EventArgs ea) =>
                {
                    ViewModel.AndroidSeeVideoCommand.Execute();
                };
            }
            else
            {
                seeVideo.Visibility = ViewStates.Gone;
            }

            // This is the second time the user is seeing the page.
            if (ViewModel.OkButtonClicked)
            {
                // The repeat showing hides Cancel, OK and the image through bindings to the same
                // flag, then runs BeginTestCommand without waiting for input.
                instructionsImage.Visibility = ViewStates.Invisible;
                var procedureBindingSet = this.CreateBindingSet<InstructionsFragment, InstructionsViewModel>();
                procedureBindingSet.Bind(cancelButton).For(x => x.BindHidden()).To(vm => vm.OkButtonClicked);
                procedureBindingSet.Bind(okButtonButton).For(x => x.BindHidden()).To(vm => vm.OkButtonClicked);
                procedureBindingSet.Bind(instructionsImage).For(x => x.BindHidden()).To(vm => vm.OkButtonClicked);
                procedureBindingSet.Apply();

                ViewModel.BeginTestCommand.ExecuteAsync();
            }
            else
            {
                // An id of 0 skips the lookup, so the image keeps its layout default.
                var image = setarrowid != 0 ? ContextCompat.GetDrawable(Activity, setarrowid) : null;
                if (image != null)
                {
                    instructionsImage.SetImageDrawable(ContextCompat.GetDrawable(Activity, setarrowid));
                }
                else
                {
                    System.Console.WriteLine("NO DRAWABLE. THIS IS BAD.");
                }
                var bindingSetDev = this.CreateBindingSet<InstructionsFragment, InstructionsViewModel>();
                bindingSetDev.Bind(cancelButton).To(vm => vm.CancelTestCommand);
                bindingSetDev.Bind(okButtonButton).For(x => x.BindHidden()).To(vm => vm.OkButtonClicked);
                // BoolNegation inverts the flag, so the custom title is hidden when
                // ShowCustomInstructionsTitle is false.
                bindingSetDev.Bind(customInstructionsTitle).For(x => x.BindHidden()).To(vm => vm.ShowCustomInstructionsTitle).WithConversion("BoolNegation");
                bindingSetDev.Bind(customInstructionsTitle).To(vm => vm.InstructionsTitle);

                okButtonButton.Click += (object e, EventArgs s) =>
                {
                    for (var i = 0; i < 1; i++)
                    {
                        var sdkVersion = Android.OS.Build.VERSION.SdkInt;
                        // For example, a landscape guide on SDK 25 sets landscape and
                        // OkButtonClicked, then returns without starting the test; the
                        // OkButtonClicked branch starts it when the view is next created. On SDK
                        // 26 or later, or for a portrait guide, the handler falls through to
                        // BeginTestCommand directly.
                        if (
                            !(ViewModel as TestViewModel).IsDisplayedPortrait &&
                            (int) sdkVersion <= 25
                        )
                        {
                            Activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
                            ViewModel.OkButtonClicked = true;
                            View.Invalidate();
                            return;
                        }
                    }
                    ViewModel.BeginTestCommand.ExecuteAsync();
                };

                // Apply runs last, after all bindings in the set have been declared.
                bindingSetDev.Apply();
            }    
        }
    }
}
