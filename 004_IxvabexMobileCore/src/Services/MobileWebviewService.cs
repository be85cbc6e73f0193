using System.Collections.Generic;
using Ixvabex.Mobile.Core.Entities;

namespace Ixvabex.Mobile.Core.Services
{
    /// <summary>
    /// Service for Mobile Webview logic
    /// </summary>
    public class MobileWebviewService
    {
        /// <summary>
        /// Returns a list of webviews that should be shown now, given the conditional logic
        /// </summary>
        public static List<MobileWebview> WebviewsToShow(IEnumerable<MobileWebview> mobileWebviews)
        {
            var webviews = new List<MobileWebview>();

            // Checks run in order and the first matching rule decides; expiry and show-once
            // exclude a webview before any rule can add it.
            foreach (var webview in mobileWebviews)
            {
                //end date is up
                if (webview.EndDate != null && System.DateTime.UtcNow > webview.EndDate)
                {
                    continue;
                }

                //only show once, and has been shown
                if (webview.OnlyShowOnce && webview.HasBeenShown)
                {
                    continue;
                }

                //never shown one
                if (!webview.HasBeenShown)
                {
                    // A webview never shown is added even when it is not set to show on every
                    // login or on an interval.
                    webviews.Add(webview);
                }

                //show on every login, and has not been shown in this login session
                else if (webview.ShowOnEveryLogin && !webview.HasBeenShownThisLogin)
                {
                    webviews.Add(webview);
                }

                //show on interval, and interval has passed since last shown
                else if (webview.ShowOnIntervalMinutes != null)
                {
                    // With no LastShown the interval counts as passed. Example: shown at 10:00
                    // with 30 minutes, it shows again after 10:30 UTC.
                    if (webview.LastShown == null || System.DateTime.UtcNow > webview.LastShown.Value.AddMinutes(webview.ShowOnIntervalMinutes.Value))
                    {
                        webviews.Add(webview);
                    }
                }
            }

            return webviews;
        }
    }
}
