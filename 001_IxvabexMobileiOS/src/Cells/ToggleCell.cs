using System;
using Foundation;
using MvvmCross.Platforms.Ios.Binding.Views;
using UIKit;

namespace Ixvabex.Mobile.iOS.Cells
{
    /// <summary>
    /// Storyboard cell with a name and an on/off switch.
    /// </summary>
    [Register(nameof(ToggleCell))]
    public class ToggleCell : MvxTableViewCell
    {
        EventHandler toggleHandler;

        public ToggleCell(IntPtr handle) : base(handle)
        {
        }

        [Outlet]
        public UILabel NameLabel { get; set; }

        [Outlet]
        public UISwitch SwitchField { get; set; }

        /// <summary>
        /// Cells are reused, so the handler attached for an earlier row is removed first and the
        /// switch only ever reports to one handler.
        /// </summary>
        public void AttachToggleEvent(EventHandler handler)
        {
            if (toggleHandler != null)
            {
                SwitchField.ValueChanged -= toggleHandler;
            }
            toggleHandler = handler;
            SwitchField.ValueChanged += toggleHandler;
        }
    }
}
