/*
 * A fragment for the balance test that adds no code; its views and lifecycle all come from the
 * generic TestFragment base.
 */
using Microsoft.AppCenter.Crashes;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;

namespace Ixvabex.Mobile.Droid.Fragments
{
    /// <summary>
    /// Hosted in the "fragmentContainer" of TestBackStackViewModel's view and added to the back
    /// stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", true)]
    public class BalanceTestFragment : TestFragment<BalanceTestViewModel>
    {
        public BalanceTestFragment()
        {

        }
    }
}
