/*
 * Declares the functional squat test screen, which adds nothing to what TestFragment provides for
 * its view model.
 */
using Android.App;
using Android.Content;
using Android.Gms.Samples.Vision.Ocrreader;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Fragments
{
    /// <summary>
    /// Presented in the fragmentContainer of the TestBackStackViewModel host and added to the back
    /// stack.
    /// </summary>
    [MvvmCross.Platforms.Android.Presenters.Attributes.MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", addToBackStack:true, popBackStack:MvvmCross.Platforms.Android.Presenters.Attributes.MvxPopBackStack.Pop)]
    public class FunctionalSquatTestFragment : TestFragment<FunctionalSquatTestViewModel>
    {
        
    }
}
