/*
 * A table cell, built from a nib, that shows a profile name and an optional second label. Styling
 * is set once in AwakeFromNib, while the name text comes from a binding that waits until the cell
 * has a data context. That binding is made only when the context is a ProfileCellModel.
 */
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Ios.Binding.Views;
using Ixvabex.Mobile.Core.ViewModels.Abstract;
using System;
using UIKit;
using Foundation;
using Ixvabex.Mobile.iOS.Extensions;
using Ixvabex.Mobile.iOS.Implementations;

namespace Ixvabex.Mobile.iOS.Sports.Cells
{
    [Register("ProfileCell")]

    public class ProfileCell : MvxTableViewCell
    {
        #region Constructors

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            BackgroundColor = UIColor.White;

            // The theme's hex color at full alpha is used for both normal and highlighted text, so
            // the name keeps its color when the row is selected.
            var selectedColor = UIColor.Clear.FromHexString(ColorSettings.Instance.TableCellColor, 1f);

            var fontLabel = UIFont.SystemFontOfSize(17);

            if (NameLabel != null)
            {
                NameLabel.Font = fontLabel;
                NameLabel.TextColor = selectedColor;
                NameLabel.HighlightedTextColor = selectedColor;
            }
            // This is checked only once, at nib load: if ProtocolLabel has no text then, it stays
            // hidden and the name is centred in the space.
            if (ProtocolLabel != null && string.IsNullOrEmpty(ProtocolLabel.Text))
            {
                ProtocolLabel.Hidden = true;
                NameLabel.TextAlignment = UITextAlignment.Center;
            }
        }

        #endregion

        #region Properties

        [Outlet]
        public UILabel NameLabel { get; private set; }

        [Outlet]
        public UILabel ProtocolLabel { get; private set; }

        [Outlet]
        public UIImageView FlagIconImageView { get; set; }

        #endregion

        public ProfileCell(IntPtr handle)
            : base(handle)
        {
            // DelayBind defers this until a DataContext is set; any other context type leaves
            // NameLabel unbound.
            this.DelayBind(() =>
            {
                if (DataContext is ProfileCellModel)
                {
                    var set = this.CreateBindingSet<ProfileCell, ProfileCellModel>();
                    set.Bind(NameLabel).To(vm => vm.Profile.Name);
                    set.Apply();
                }
            });
        }

        #region Private Methods

        private void ReleaseDesignerOutlets()
        {
        }

        #endregion
    }
}
