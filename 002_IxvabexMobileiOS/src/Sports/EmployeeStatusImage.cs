/*
 * A UIImageView subclass registered with the Objective-C runtime so nibs can create it; it adds no
 * behaviour.
 */
using System;
using Foundation;
using UIKit;

namespace Ixvabex.Mobile.iOS.Sports
{
    [Register ("EmployeeStatusImage")]
    public class EmployeeStatusImage : UIImageView
    {
		public EmployeeStatusImage (IntPtr handle) : base (handle)
        {
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
