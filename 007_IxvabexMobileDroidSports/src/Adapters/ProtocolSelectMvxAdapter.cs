/*
 * Feeds a RecyclerView from the view model's AllTableItems and picks one of three row layouts by
 * item type: a protocol dropdown row, a switch row for each RegulationMeasure, and a header row
 * for anything else. GetItemViewType classifies the item at a position, OnCreateViewHolder
 * inflates the matching layout and holder, and OnBindViewHolder lets the base MvvmCross adapter
 * attach the item before telling measure rows their position. User actions go back through the
 * shared ProtocolSelectViewModel: choosing a protocol calls OnProtocolSelected, and flipping a
 * switch calls OnMeasureToggled.
 */
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using Ixvabex.Mobile.Droid.Adapters;

namespace Ixvabex.Mobile.Droid.Sports.Adapters
{
    public class ProtocolSelectMvxAdapter : MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerAdapter
    {
        private ProtocolSelectViewModel _viewModel { get; set; }
        private RecyclerView _recyclerView { get; set; }

        public ProtocolSelectMvxAdapter(IMvxAndroidBindingContext bindingContext, ProtocolSelectViewModel viewModel, RecyclerView recyclerView) : base(bindingContext)
        {
            _viewModel = viewModel;
            _recyclerView = recyclerView;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // A fresh binding context per row, built on the adapter's inflater holder, gives each
            // holder its own data context for its DelayBind bindings.
            var bindingContext = new MvxAndroidBindingContext(parent.Context, this.BindingContext.LayoutInflaterHolder);

            LayoutInflater inflater = LayoutInflater.From(parent.Context);
            View itemView;
            switch (viewType)
            {
                // Codes come from GetItemViewType: 0 is the dropdown and 1 is a measure. Any other
                // value, including the -1 returned for unmatched items, falls to the header
                // layout.
                case 0:
                    itemView = inflater.Inflate(Resource.Layout.list_item_protocol_picker, parent, false);
                    return new ProtocolPickerViewHolder(itemView, bindingContext, _viewModel);
                case 1:
                    itemView = inflater.Inflate(Resource.Layout.list_item_toggle, parent, false);
                    return new MeasureListItemViewHolder(itemView, bindingContext, _viewModel);
                default:
                    itemView = inflater.Inflate(Resource.Layout.list_item_header, parent, false);
                    return new HeaderViewHolder(itemView, bindingContext);
            }
        }
        /// <summary>
        /// ElementAt walks AllTableItems to the position and throws if the position is past the
        /// end. For items [Header, ProtocolDropdown, RegulationMeasure] this returns -1, 0 and 1.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = _viewModel.AllTableItems.ElementAt(position);
            if (item is AbstractProtocolSelectViewModel.ProtocolDropdown)
            {
                return 0;
            }
            else if (item is RegulationMeasure)
            {
                return 1;
            }
            return -1;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The base call sets the row's item as the holder's data context, which runs the
            // bindings queued with DelayBind.
            base.OnBindViewHolder(holder, position);

            if (holder is ProtocolPickerViewHolder)
            {
            }
            else if (holder is MeasureListItemViewHolder measureHolder)
            {
                // Measure rows need their position because the switch handler looks the item up in
                // AllTableItems by position, and a recycled holder moves between positions.
                measureHolder.Setup(position);
            }
        }

        class ProtocolPickerViewHolder : TextViewViewHolder
        {
            public ProtocolSelectViewModel ViewModel { get; set; }
            public TextView ValueTextView { get; set; }
            public Button TouchBlockerBtn { get; set; }

            public ProtocolPickerViewHolder(View itemView, IMvxAndroidBindingContext context, ProtocolSelectViewModel viewModel)
                : base(itemView, context)
            {
                ViewModel = viewModel;
                ValueTextView = itemView.FindViewById<TextView>(Resource.Id.pickerTextView);
                TouchBlockerBtn = itemView.FindViewById<Button>(Resource.Id.touchBlockerBtn);

                // Bindings wait until a ProtocolDropdown is the data context. The label and the
                // value text both show its DisplayText.
                this.DelayBind(() => {
                    var bindingSet = this.CreateBindingSet<ProtocolPickerViewHolder, AbstractProtocolSelectViewModel.ProtocolDropdown>();
                    bindingSet.Bind(DisplayNameTextView).To(x => x.DisplayText);
                    bindingSet.Bind(ValueTextView).To(x => x.DisplayText);
                    bindingSet.Apply();
                });

                TouchBlockerBtn.Click += (sender, e) =>
                {
                    // The menu is anchored under the value text and filled from the symptoms_menu
                    // resource plus one entry per available protocol. Each entry's item ID is its
                    // OrganizationProtocolId, so the click handler can pass that ID straight back.
                    PopupMenu menu = new PopupMenu(Activity, ValueTextView);
                    menu.Inflate(Resource.Menu.symptoms_menu);

                    foreach (var protocol in ViewModel.ProtocolSelect.AvailableProtocols)
                    {
                        menu.Menu.Add(0, protocol.OrganizationProtocolId, 0, protocol.Name);
                    }

                    menu.MenuItemClick += (s, arg) =>
                    {
                        // After a choice the value text is recoloured to timberwolf. Nothing in
                        // this adapter sets the colour back.
                        ViewModel.OnProtocolSelected(arg.Item.ItemId);
                        int color = ContextCompat.GetColor(Activity, Resource.Color.timberwolf);
                        ValueTextView.SetTextColor(new Android.Graphics.Color(color));
                    };

                    menu.Show();
                };
            }
        }

        class MeasureListItemViewHolder : BaseViewHolder
        {
            private Switch _measureSwitch { get; set; }
            private ProtocolSelectViewModel _viewModel { get; set; }
            private int _rowPosition { get; set; }

            public MeasureListItemViewHolder(View itemView, IMvxAndroidBindingContext context, ProtocolSelectViewModel viewModel)
                : base(itemView, context)
            {
                _viewModel = viewModel;
                _measureSwitch = itemView.FindViewById<Switch>(Resource.Id.measurementSwitch);
                // Click is raised by user taps, not by the binding setting Checked. Comparing with
                // IsSelected means only a real change reaches the view model. For example,
                // IsSelected false with the switch now checked calls OnMeasureToggled(measure.Id,
                // true).
                _measureSwitch.Click += (sender, e) =>
                {
                    var item = _viewModel.AllTableItems.ElementAt(_rowPosition);
                    if (item is RegulationMeasure measure && measure.IsSelected != _measureSwitch.Checked)
                    {
                        _viewModel.OnMeasureToggled(measure.Id, _measureSwitch.Checked);
                    }
                };

                this.DelayBind(() =>
                {
                    var bindingSet = this.CreateBindingSet<MeasureListItemViewHolder, RegulationMeasure>();
                    bindingSet.Bind(_measureSwitch).For("Text").To(x => x.Name);
                    // Binding Checked to IsSelected restores each measure's state when a recycled
                    // switch is rebound to another row.
                    bindingSet.Bind(_measureSwitch).For("Checked").To(x => x.IsSelected);
                    bindingSet.Apply();
                });
            }

            /// <summary>
            /// Called on every bind so the click handler indexes the row this holder currently
            /// shows.
            /// </summary>
            public void Setup(int rowPosition)
            {
                this._rowPosition = rowPosition;
            }
        }

        class HeaderViewHolder : TextViewViewHolder
        {
            public HeaderViewHolder(View itemView, IMvxAndroidBindingContext context)
                : base(itemView, context)
            {
                this.DelayBind(() => {
                    var bindingSet = this.CreateBindingSet<HeaderViewHolder, AbstractProtocolSelectViewModel.Header>();
                    bindingSet.Bind(DisplayNameTextView).For("Text").To(x => x.Text);
                    bindingSet.Apply();
                });
            }
        }
    }
}
