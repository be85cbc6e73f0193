/*
 * Shows the arms-extended test screen and keeps its three focus images in step with the view
 * model. OnCreateView inflates a layout through MvvmCross binding. OnViewCreated then looks up the
 * overlay and the image views and subscribes to the view model's PropertyChanged event. From then
 * on, the handler flips image visibility on changes to GreenLevel, IsFocusShowing and
 * IsFocusTextShowing. The lookups must finish before the subscription, because the handler
 * dereferences those fields.
 */
using System.ComponentModel;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

using Ixvabex.Mobile.Core.ViewModels;

using AR = Ixvabex.Mobile.Droid.Resource;

namespace Ixvabex.Mobile.Droid.Fragments
{
    /// <summary>
    /// Puts the fragment into the "fragmentContainer" of the host for TestBackStackViewModel, and
    /// the true argument adds it to the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), "fragmentContainer", true)]
    public class CobaltArmsExtendedTestFragment : TestFragment<CobaltArmsExtendedTestViewModel>
    {
        protected View CobaltOverlay { get; set; }
        protected ImageView CobaltFocusView { get; set; }
        protected ImageView CobaltFocusTextView { get; set; }
        protected ImageView CobaltFocusGreenView { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The view returned by the base call is discarded, and this binding-inflated view is
            // used instead, so bindings declared in the layout attach to the ViewModel.
            var view = this.BindingInflate(Resource.Layout.fragment_cobaltTest, null);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Lookups happen here rather than in OnCreateView because the fragment's View property
            // is only set after OnCreateView has returned.
            CobaltOverlay = View.FindViewById(Resource.Id.cobaltOverlay);
            CobaltFocusView = View.FindViewById<ImageView>(Resource.Id.cobaltFocusImage);
            CobaltFocusTextView = View.FindViewById<ImageView>(Resource.Id.cobaltFocusImageText);
            CobaltFocusGreenView = View.FindViewById<ImageView>(Resource.Id.cobaltFocusImageGreen);

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            view.RequestLayout();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(CobaltArmsExtendedTestViewModel.GreenLevel):
                    // Only a GreenLevel of exactly 2 swaps in the green image. Any other value,
                    // such as 1 or 3, shows the plain focus image and hides the green one.
                    if (ViewModel.GreenLevel == 2)
                    {
                        CobaltFocusView.Visibility = ViewStates.Invisible;
                        CobaltFocusGreenView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        CobaltFocusView.Visibility = ViewStates.Visible;
                        CobaltFocusGreenView.Visibility = ViewStates.Invisible;
                    }
                    break;
                case nameof(CobaltArmsExtendedTestViewModel.IsFocusShowing):
                    // Turning focus on reveals only the plain image and leaves the green image as
                    // it was. Turning it off hides both images.
                    if (ViewModel.IsFocusShowing)
                    {
                        CobaltFocusView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        CobaltFocusView.Visibility = ViewStates.Invisible;
                        CobaltFocusGreenView.Visibility = ViewStates.Invisible;
                    }
                    break;
                case nameof(CobaltArmsExtendedTestViewModel.IsFocusTextShowing):
                    // The text image is toggled on its own, apart from the two focus images.
                    if (ViewModel.IsFocusTextShowing)
                    {
                        CobaltFocusTextView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        CobaltFocusTextView.Visibility = ViewStates.Invisible;
                    }
                    break;
            }
        }
    }
}
