/*
 * Shows the symptoms step as a recycler-view list whose items, title and toolbar buttons are all
 * bound to the view model.
 */
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Sports.Adapters;
using Ixvabex.Mobile.Core.ViewModels;
namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    [MvxFragmentPresentation(typeof(TestBackStackViewModel), Resource.Id.fragmentContainer)]
    public class SymptomsFragment : BaseFragment<SymptomsViewModel>
    {
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // The base result is ignored; the view comes from binding-inflating fragment_symptoms
            // with no parent, so the layout's bindings attach to this fragment's context.
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_symptoms, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SetupToolbarManage(false);
            // This is only the initial label, because the NextButtonLabel binding below replaces
            // it once applied.
            this.SaveButton.Text = "Skip";


            var recyclerView = this.View.FindViewById<MvxRecyclerView>(Resource.Id.list_items_recycler_view);

            // The adapter shares the fragment's binding context and view model.
            var symptomsViewAdapter = new SymptomsMvxAdapter((IMvxAndroidBindingContext)BindingContext, ViewModel);
            recyclerView.Adapter = symptomsViewAdapter;

            var set = this.CreateBindingSet<SymptomsFragment, SymptomsViewModel>();
            set.Bind(TitleTextView).To(vm => vm.Title);

            set.Bind(CancelButton).To(vm => vm.DismissCommand);
            set.Bind(SaveButton).For(p => p.Text).To(vm => vm.NextButtonLabel);
            set.Bind(SaveButton).To(vm => vm.NextCommand);
            // The list is filled from the view model's Symptoms collection through this binding,
            // not by direct assignment.
            set.Bind(symptomsViewAdapter).For(p => p.ItemsSource).To(vm => vm.Symptoms);
            set.Apply();

        }
    }
}
