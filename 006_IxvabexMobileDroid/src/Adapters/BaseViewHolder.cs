/*
 * Recycler view holders for MvvmCross lists. The base holder captures the current top activity,
 * and the text variant caches its display-name label.
 */
using Android.Views;
using Android.Widget;
using Android.App;

using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;

using MvvmCross.Droid.Support.V7.RecyclerView;

namespace Ixvabex.Mobile.Droid.Adapters
{
    public class BaseViewHolder : MvxRecyclerViewHolder
    {
        public Activity Activity { get; }

        public BaseViewHolder(View itemView, IMvxAndroidBindingContext context)
            : base(itemView, context)
        {
            // Read once at construction, so a holder keeps the activity that was on top when it
            // was created.
            Activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
        }
    }

    public class TextViewViewHolder : BaseViewHolder
    {
        public TextView DisplayNameTextView { get; set; }

        public TextViewViewHolder(View itemView, IMvxAndroidBindingContext context)
            : base(itemView, context)
        {

            // FindViewById returns null when the item layout has no displayName view.
            DisplayNameTextView = itemView.FindViewById<TextView>(Resource.Id.displayName);
            
        }
    }
}
