/*
 * Shows and hides a loading overlay through Acr.UserDialogs and opens URLs through UIApplication
 * on the main thread.
 */
using System;

using Acr.UserDialogs;
using Foundation;
using Ixvabex.Mobile.Core.Managers;
using UIKit;

namespace Ixvabex.Mobile.iOS.Implementations.Managers
{
    public class HudManager : IHudManager
    {
        public void Show(string message, bool allowInteraction = false)
        {
            // Allowing interaction removes the black mask so the views behind the overlay can
            // still be used.
            UserDialogs.Instance.ShowLoading(message, allowInteraction ? MaskType.None : MaskType.Black);
        }

        public void Dismiss()
        {
            try
            {
                // Any exception from hiding is swallowed.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
            }
        }

        public void GoToApp(string url, IUserDialogs dialogs)
        {
            UIApplication.SharedApplication.InvokeOnMainThread(() => UIApplication.SharedApplication.OpenUrl(new NSUrl(url), new NSDictionary(), null));
        }
    }
}
