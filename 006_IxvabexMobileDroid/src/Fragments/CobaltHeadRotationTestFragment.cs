/*
 * Registers the head-rotation test screen with the back-stack host and adds no behaviour beyond
 * TestFragment.
 */
using MvvmCross.Platforms.Android.Presenters.Attributes;

using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", true)]
    public class CobaltHeadRotationTestFragment : TestFragment<CobaltHeadRotationTestViewModel>
    {

    }
}
