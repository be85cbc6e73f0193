/*
 * Opens the iOS share sheet for one file from the key window's root controller and deletes the
 * file once the sheet closes.
 */
using Ixvabex.Mobile.Core.Managers;
using Foundation;
using UIKit;
using System.IO;

namespace Ixvabex.Mobile.iOS.Implementations.Managers
{
    public class ShareManager : IShareManager
    {
        public void ShareFile(string filePath, string mimeType)
        {
            NSUrl url = NSUrl.FromFilename(filePath);
            var activityViewController = new UIActivityViewController(new NSObject[] { url }, null);

            activityViewController.CompletionWithItemsHandler += (activityType, completed, returnedItems, error) =>
            {
                // Runs whether sharing finished or was cancelled, so the file is removed either
                // way.
                File.Delete(filePath);
            };

            // An empty array excludes no activity types.
            activityViewController.ExcludedActivityTypes = new NSString[0];
            UIApplication.SharedApplication.KeyWindow.RootViewController.PresentViewController(activityViewController, true, null);
        }
    }
}
