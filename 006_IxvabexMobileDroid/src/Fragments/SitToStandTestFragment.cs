/*
 * Presents the sit-to-stand test as a back-stack fragment in the host container; all its behaviour
 * comes from TestFragment with SitToStandTestViewModel as its view model.
 */
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Views;
using Android.Widget;

using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), Resource.Id.fragmentContainer, true, PopBackStack = MvvmCross.Platforms.Android.Presenters.Attributes.MvxPopBackStack.Pop_Single)]
    public class SitToStandTestFragment : TestFragment<SitToStandTestViewModel>
    {
    }
}
