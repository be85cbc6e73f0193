/*
 * Entry point that installs the Sports colour palette before UIKit starts, because AppDelegate's
 * appearance setup reads ColorSettings.Instance.
 */
using UIKit;
using Ixvabex.Mobile.iOS.Implementations;
using Ixvabex.Mobile.iOS.Sports.Implementations;

namespace Ixvabex.Mobile.iOS.Sports
{
    public class Application
    {
        private static void Main (string[] args)
        {
            ColorSettings.Instance = new SportsColors();

            UIApplication.Main(args, null, "AppDelegate");
        }

    }
}
