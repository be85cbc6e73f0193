/*
 * Lists symptoms with one row type that pairs the symptom name with a score picker on the protocol
 * picker layout. Bindings show each Symptom's Name and ScoreDisplay. Tapping the row's button
 * opens a menu built from PickerSymptoms. The chosen key is written as the Score of the symptom at
 * the holder's row, the value text is recoloured, and SymptomsChangedCommand runs.
 * OnBindViewHolder passes each row's position in, because that handler indexes ViewModel.Symptoms
 * by it.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Ixvabex.Mobile.Core.Entities;
using Ixvabex.Mobile.Core.Sports.ViewModels;
using Ixvabex.Mobile.Core.ViewModels;
using Ixvabex.Mobile.Droid.Adapters;

namespace Ixvabex.Mobile.Droid.Sports.Adapters
{
    public class SymptomsMvxAdapter : MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerAdapter
    {
        private SymptomsViewModel ViewModel { get; set; }

        public SymptomsMvxAdapter(IMvxAndroidBindingContext bindingContext, SymptomsViewModel viewModel) : base(bindingContext)
        {
            ViewModel = viewModel;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var bindingContext = new MvxAndroidBindingContext(parent.Context, this.BindingContext.LayoutInflaterHolder);
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_item_protocol_picker, parent, false);
            return new SymptomViewHolder(itemView, bindingContext, ViewModel);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The base call sets the row's Symptom as the data context, which applies the
            // DelayBind bindings below.
            base.OnBindViewHolder(holder, position);

            SymptomViewHolder viewHolder = holder as SymptomViewHolder;
            // The position is recorded on every bind, since a recycled holder shows a different
            // symptom each time.
            viewHolder.SetupSymptomViewHolder(position);
        }

        class SymptomViewHolder : TextViewViewHolder
        {
            public SymptomsViewModel ViewModel { get; set; }
            public TextView ValueTextView { get; set; }
            public Button TouchBlockerBtn { get; set; }
            public int RowPosition { get; set; }

            public SymptomViewHolder(View itemView, IMvxAndroidBindingContext context, SymptomsViewModel viewModel)
                : base(itemView, context)
            {
                ViewModel = viewModel;
                ValueTextView = itemView.FindViewById<TextView>(Resource.Id.pickerTextView);
                TouchBlockerBtn = itemView.FindViewById<Button>(Resource.Id.touchBlockerBtn);

                TouchBlockerBtn.Click += (sender, e) => {
                    PopupMenu menu = new PopupMenu(Activity, ValueTextView);
                    menu.Inflate(Resource.Menu.symptoms_menu);

                    foreach (var keyValuePair in ViewModel.PickerSymptoms)
                    {
                        // The key, cast to int, becomes the menu item ID, and the value becomes
                        // the title. This lets the click handler map the ID back to its entry.
                        menu.Menu.Add(0, (int)keyValuePair.Key, 0, keyValuePair.Value);
                    }

                    menu.MenuItemClick += (s, arg) => {
                        // Finds the entry whose key matches the clicked ID and stores that key as
                        // the score. An entry labelled "None" turns the text green, and any other
                        // entry turns it red. The command runs after the score is stored, so it
                        // sees the new value.
                        var itemValue = ViewModel.PickerSymptoms.Find(obj => (int)obj.Key == arg.Item.ItemId);
                        // This assumes Symptoms is in the same order as the adapter's items,
                        // because RowPosition comes from the adapter position.
                        ViewModel.Symptoms[RowPosition].Score = (int)itemValue.Key;
                        int color = itemValue.Value == "None" ? Resource.Color.mediumSeaGreen : Resource.Color.maximumRed;
                        int colorValue = ContextCompat.GetColor(Activity, color);
                        ValueTextView.SetTextColor(new Android.Graphics.Color(colorValue));

                        ViewModel.SymptomsChangedCommand.Execute();
                    };

                    menu.Show();
                };

                this.DelayBind(() => {
                    var bindingSet = this.CreateBindingSet<SymptomViewHolder, Symptom>();
                    bindingSet.Bind(DisplayNameTextView).To(x => x.Name);
                    bindingSet.Bind(ValueTextView).To(x => x.ScoreDisplay);
                    bindingSet.Apply();
                });
            }

            public void SetupSymptomViewHolder(int rowPostion)
            {
                RowPosition = rowPostion;
            }
        }
    }
}
