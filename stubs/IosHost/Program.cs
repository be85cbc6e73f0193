// Stands in for the iPhone: launches the iOS app head (002) from its own Application.Main on a fresh
// store, prints the managers its Setup registered, and ends once the first screen is shown (up to 30 s).
using System.Reflection;
using Ixvabex.Hosts;
using MvvmCross.Platforms.Ios.Presenters;

namespace Ixvabex.IosHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return HeadHost.Run("ioshost", () =>
            {
                // As the phone runs the app: the head's Main, which hands its delegate name to UIApplication.Main.
                System.Console.WriteLine("host: Ixvabex.Mobile.iOS.Sports.Application.Main");
                typeof(Mobile.iOS.Sports.Application).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }, presenter => ((MvxIosViewPresenter)presenter).Shown);
        }
    }
}
