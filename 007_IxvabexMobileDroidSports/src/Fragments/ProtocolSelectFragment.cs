/*
 * Native screen, with no WebView, that lists protocols in a recycler view, with back and next
 * buttons driven by the view model. After the layout is inflated, it finds the two buttons and the
 * list by id and attaches a ProtocolSelectMvxAdapter built from the fragment's binding context and
 * view model. One binding set then ties the button texts and commands, the list items and the
 * title to the view model.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Droid.Fragments.Base;
using Ixvabex.Mobile.Droid.Sports.Adapters;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;

namespace Ixvabex.Mobile.Droid.Sports.Fragments
{
    /// <summary>
    /// The fragment is hosted under ProtocolSelectBackStackViewModel and added to the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(ProtocolSelectBackStackViewModel), Resource.Id.fragmentContainer, addToBackStack: true)]
    public class ProtocolSelectFragment : BaseFragment<ProtocolSelectViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return this.BindingInflate(Resource.Layout.fragment_protocol_select, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // These lookups need the layout inflated in OnCreateView. If an id is missing from
            // fragment_protocol_select, the result is null and the code below fails.
            var protocolButton = View.FindViewById<Button>(Resource.Id.protocol_button);
            var nextButton = View.FindViewById<Button>(Resource.Id.next_button);
            var protocolList = View.FindViewById<MvxRecyclerView>(Resource.Id.protocol_list);
            // The cast requires the fragment's BindingContext to be an IMvxAndroidBindingContext;
            // otherwise it throws InvalidCastException. The adapter is attached before set.Apply,
            // so the bound items go through this adapter.
            var adapter = new ProtocolSelectMvxAdapter((IMvxAndroidBindingContext)BindingContext, ViewModel, protocolList);
            protocolList.Adapter = adapter;

            var set = this.CreateBindingSet<ProtocolSelectFragment, ProtocolSelectViewModel>();
            // Each button is bound twice: its Text to a label property, and its default click
            // target to a command.
            set.Bind(protocolButton).For(b => b.Text).To(vm => vm.BackText);
            set.Bind(protocolButton).To(vm => vm.BackToProfileCommand);
            set.Bind(nextButton).For(b => b.Text).To(vm => vm.NextText);
            set.Bind(nextButton).To(vm => vm.ContinueToTestsCommand);
            // Changes to AllTableItems are passed to the list through ItemsSource, which feeds the
            // custom adapter set above.
            set.Bind(protocolList).For(p => p.ItemsSource).To(vm => vm.AllTableItems);
            set.Bind(TitleTextView).To(vm => vm.Title);

            // None of the bindings above take effect until Apply is called.
            set.Apply();
        }
    }
}
